/*
 * Holds one clip's data as read from JSON: identity, asset IDs and players, timing in
 * milliseconds, display URLs, stats, publisher, overlay, remarks, tags and actions. JsonProperty
 * attributes map isExplicit and isBoosted to differently named JSON keys, and hasPlayedCalledOnce
 * is kept out of JSON so it exists only in memory. Clone builds a new Clip from only part of these
 * fields, and GetObjectData adds nothing to the SerializationInfo it receives.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System;

/// <summary>
/// Contains all the information necessary to display and play a clip
/// </summary>
[Serializable()]
public class Clip : ISerializable, ICloneable
{

    // General Info

    /// <summary>
    /// This Id identifies this object for other miscellaneous purposes. 
    /// It's not guaranteed that this Id is unique or reliable, so some fields will be used instead for unique identifiers.
    /// </summary>
    public string                   id;

    /// <summary>
    /// This is the type of the clip.
    /// </summary>
    public string                   type;

    /// <summary>
    /// If true, show this clip in ads/promoted areas of the app/interface.
    /// </summary>
    public bool                     promoted;

    // Asset Info

    /// <summary>
    /// ID to the default video clip. 
    /// Use videoClip instead.
    /// </summary>
    public string clip;

    /// <summary>
    /// ID to the video clip.
    /// </summary>
    public string videoClip;

    /// <summary>
    /// Optional. Display title of the clip. 
    /// We no longer recommend titles, as they raise user expectations when watching a clip that cannot always be fulfilled.
    /// Instead, rely on the context to convey what a clip contains.
    /// </summary>
    public string title;


    /// <summary>
    /// This one is the actual description string
    /// </summary>
    public string description;


    /// <summary>
    /// True if the clip contains (let us say) explicit language, or violent content.
    /// </summary>
    [JsonProperty("explicit")]
    public bool isExplicit;

    /// <summary>
    /// Optional URL to a streaming clip provided in response to "clips.get" requests. 
    /// Provider can be "youtube" or "kaltura".
    /// </summary>

    public string provider;
    public string player;

    public string videoPlayer;
    public string videoProvider;


    /// <summary>
    /// A collection of keys that have to be included in the analytics object every time we call updateView or one of the video tracking calls (start,progress,quartile,stop).
    /// </summary>
    public IDictionary<string, object> context;

    /// <summary>
    /// Extra optional volume adjustment. 
    /// If missing and clip is loudness normalized, means 0dB. Else 
    /// Negative will attempt to turn a loud clip down. Float in units of dB.
    /// The current Mixer doesn't allow positive volume shifts to clip a too-quiet clip, but this is self-correcting as all clips are planned to be volume normalized.
    /// </summary>
    public float?                   volume;

    /// <summary>
    /// This indicates the boost data.
    /// If true, this is a boosted clip. 
    /// If false or not present, normal clip.
    /// </summary>
    [JsonProperty("was_boosted")]
    public bool                     isBoosted;

    /// <summary>
    /// If present, how long this clip will last in milliseconds.
    /// Previously used as synonym for endTime.
    /// </summary>
    public long? duration;

    /// <summary>
    /// Same as id.
    /// </summary>
    public int videoId;

    /// <summary>
    /// Optional start time (ms) in a streamed clip. Clips typically start at zero.
    /// </summary>
    public long startTime;

    /// <summary>
    /// Optional end time (ms) in a streamed clip. The absence (or presence of a value of zero) means that the clip stops when the video runs out.
    /// </summary>
    public long endTime;

    /// <summary>
    /// URL to a preview image for this video clip, typically the first frame rendered at a smaller scale.
    /// </summary>
    public string thumbnailURL;

    /// <summary>
    /// Optional sharing URL for the clip, if it is shareable.
    /// </summary>
    public string shareURL;

    /// <summary>
    /// Additional general stats about the clip.
    /// </summary>
    public Stats? stats;

    public string audioId;
    public string audioClip;
    public string audioPlayer;
    public string audioProvider;

    public string imageId;
    /// <summary>
    /// Optional image if the clip is a photo.
    /// </summary>
    public string imageUrl;

    /// <summary>
    /// True if clip is published
    /// </summary>
    public bool published;

    /// <summary>
    /// Clip's rating
    /// </summary>
    public int rating;

    /// <summary>
    /// TTL of clip
    /// </summary>
    public int ttl;

    /// <summary>
    /// If true, clip is hidden.
    /// </summary>
    public bool hide;

    public string creator;

    /// <summary>
    /// Link image used to describe a clip in link preview
    /// </summary>
    public string clipThumbImageId;

    /// <summary>
    /// "clip thumb" url from response
    /// </summary>
    public String clipThumb;

    /// <summary>
    /// Keeping track of playing the clip
    /// </summary>
    [JsonIgnore]
    public bool hasPlayedCalledOnce;

    /// <summary>
    /// Publisher information to the clip. 
    /// This typically shows up at the footer of a card.
    /// It represents the clip creator but free to set by the distributors.
    /// </summary>
    public Publisher? publisher;

    /// <summary>
    /// Overlay information shown with the clip
    /// </summary>
    public ClipOverlay? overlay;

    /// <summary>
    /// Remarks attached to the clip
    /// </summary>
    public Remark[] remarks;

    /// <summary>
    /// Any string of hashtags that are tunable
    /// </summary>
    public Tag[] tags;

    /// <summary>
    /// Optional ID of a tags-server entity that describes this clip. Example "character:twilight".
    /// </summary>
    public string branchID;

    /// <summary>
    /// Actions that can be performed for this clip.
    /// </summary>
    public List<UserAction> actions;

    /// <summary>
    /// Returns the first action whose type is "provider_button", or null when none matches. Find is
    /// called on actions directly, so actions must be non-null when this is read.
    /// </summary>
    public UserAction providerAction { get { return actions.Find(x => x.type == "provider_button"); } }

    /// <summary>
    /// Sets whether the clip is boosted
    /// </summary>
    /// <param name="boost">bool parameter to specify whether the clip is boosted or not.</param>
    public void SetBoost(bool boost)
    {
        // Only changes isBoosted, the same field JSON fills from the "was_boosted" key.
        isBoosted = boost;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
    }

    public object Clone()
    {
        // Only the fields listed here are copied; every other field, such as videoClip, tags,
        // remarks, stats or published, keeps its default (null, false or zero) on the copy.
        // context and actions are reference types, so the copy shares them and adding to the
        // copy's actions list changes the original's list too. overlay and publisher are structs
        // and are copied by value.
        return new Clip()
        {
            id = this.id,
            player = this.player,
            clip = this.clip,
            title = this.title,
            volume = this.volume,
            isBoosted = this.isBoosted,
            duration = this.duration,
            startTime = this.startTime,
            endTime = this.endTime,
            thumbnailURL = this.thumbnailURL,
            shareURL = this.shareURL,
            overlay = this.overlay,
            publisher = this.publisher,
            context = this.context,
            actions = this.actions,
        };
    }
}
