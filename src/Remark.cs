/*
 * Represents one remark attached to a clip: sharing info, comment text, asset and thumbnail URLs,
 * user and relayer IDs, a display method and a seen flag, read from JSON with several keys renamed
 * by JsonProperty. The private fields carry no JsonProperty, so the default Newtonsoft.Json
 * settings neither fill nor write them. The nested Metadata type builds a dictionary for video
 * masking, and Creator holds a creator's profile.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

/// <summary>
/// Optional data associated with a Clip that informs the Player or UI how to react to users. 
/// These multiple data points mean nothing individually—what matters is the metadata, content, and metatype.
/// </summary>
public class Remark
{
    
    public string               rid;

    /// <summary>
    /// POSIX timestamp of the remark.
    /// </summary>
    public long                 timestamp;

    /// <summary>
    /// Optional URL to a sharing webpage for this message. If missing, a sharesheet may use the host app's URL.
    /// </summary>
    [JsonProperty("share_url")]
    public string               shareURL;

    /// <summary>
    /// Optional type of webpage to share. Typical values are "clip", "video", and "article". If missing, media applications will use a default type of "article".
    /// </summary>
    public string               shareType;


    private string              type;

    /// <summary>
    /// Free-form keys; with Newtonsoft.Json, nested JSON objects or arrays inside context arrive as
    /// JObject or JArray values.
    /// </summary>
    public IDictionary<string, object>              context;

    /// <summary>
    /// Required for "text", "comment", and "user" remarkTypes. Omitted in other remarkTypes.
    /// </summary>
    public string comment;

    /// <summary>
    /// Optional picture or video URL (and mime-type). Typically used with "photo" remarks.
    /// </summary>
    [JsonProperty("asseturl")]
    public string               assetURL;

    /// <summary>
    /// Optional thumbnail image. Typically used with "video" remarks.
    /// </summary>
    [JsonProperty("thumb")]
    public string               thumbnailURL;

    /// <summary>
    /// Required if remarkType is "user". Optional if remarkType is something else.
    /// </summary>
    public int?                 userid;


    /// <summary>
    /// If present, this content is to HINT that a message from a certain user should
    /// be handled in other non-standard ways. For instance, mirroring a content reward could involve
    /// ensuring that a message is displayed to the Rewardee but not the Rewarder.
    /// </summary>
    public int?                 relayer;

    public DisplayMethod displayMethod;

    /// <summary>
    /// Nullable, so a missing key stays null and can be told apart from an explicit false.
    /// </summary>
    public bool? seen;

    private bool? hidden;

    private string cdnurl;
    private int start_time;
    
    private int library_id;

    private string media_type;
    private string asseturl;

    private int remarkScore;




    [Serializable]
    public class Metadata
    {
        public string   videoMaskFrame;
        public string   videoPreviewBounds;

        /// <summary>
        /// Metadata has no parameterless constructor, so Newtonsoft.Json builds it through this
        /// constructor by matching JSON keys to the parameter names.
        /// </summary>
        public Metadata(string videoMaskFrame, string videoPreviewBounds)
        {
            this.videoMaskFrame = videoMaskFrame;
            this.videoPreviewBounds = videoPreviewBounds;
        }

        public IDictionary<string, object> dictionary
        {
            get
            {
                // Returns both entries only when videoMaskFrame is non-empty, and
                // videoPreviewBounds may then be null. For example, ("f", null) gives
                // videoMaskFrame "f" with null bounds, while ("", "b") gives null even though
                // bounds is set.
                if (!string.IsNullOrEmpty(videoMaskFrame))
                    return new Dictionary<string, object>
                    {
                        { "videoMaskFrame", videoMaskFrame}, { "videoPreviewBounds", videoPreviewBounds }
                    };

                return null;
            }
        }
    }


    /// <summary>
    /// JSON keys match these field names as written, including the snake_case reel_link and
    /// profile_img.
    /// </summary>
    [Serializable]
    public class Creator
    {
        public int userid;
        public string username;
        public bool verified;


        /// <summary>
        /// Link to the user's channel (may include #tag)
        /// aka reelLink
        /// </summary>
        public string reel_link;


        /// <summary>
        /// If available, user's personal full name
        /// </summary>
        public string name;

        /// <summary>
        /// Url to profile picture of user
        /// </summary>
        public string avatar;

        public string profile_img;

        /// <summary>
        /// if available, user's description (self-assigned)
        /// </summary>
        public string description;


        /// <summary>
        /// whether or not user following the creator (to be used in followers API)
        /// </summary>
        public int followed;
    }
}
