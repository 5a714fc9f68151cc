/*
 * Describes something a user can tune into or follow: a branch ID, display strings, a follow
 * state, images per follow state, colors, an item type and a deep link. The textimg and icon
 * properties read the "other" entry of assets and return an empty string when assets is null or
 * lacks that key. pivot and pivotClip are marked JsonIgnore, so they are set only in memory.
 * Equality uses the struct's default Equals across every field.
 */
using System.Runtime.Serialization;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// A URI-like string of like type / like creator combinations. 
/// "#fuzzy" returns all fuzzy animals. "@" followed by a user name returns all likes from that user.
/// Struct used in the Remark object of the likes API
/// 
/// How to retrieve different kinds of "branch IDs."
/// </summary>
public struct Tunable : ISerializable
{
    /// <summary>
    /// Identifier used to describe the unique "distribution branch" of a piece of content. 
    /// For instance, a hashtag, a channel, a campaign, or other taxonomy uses this identifier. 
    /// The identifier has a format of "prefix:id", where prefix describes the content of the id field. 
    /// </summary>
    public string                 branchId;

    /// <summary>
    /// Default display string. Typically, max. one line.
    /// </summary>
    public string                 title;

    /// <summary>
    /// Alternate secondary display string. Also used as the name in a Like User Profile.
    /// </summary>
    public string                 tagline;


    /// <summary>
    /// Optional second line secondary display string. Currently unused.
    /// </summary>
    public string                 subtitle;

    /// <summary>
    /// Follow state
    /// </summary>
    public FollowState? followed;

    /// <summary>
    /// Keyed by user state, value is the representation of the tunable itself in that state.
    /// <para>  keys = "other", "following", "noFollow" </para>
    /// </summary>
    public IDictionary<string, ImageSource> assets;

    /// <summary>
    /// One image pair per follow state; the textimg property falls back to icon when textimg is
    /// null.
    /// </summary>
    public struct ImageSource
    {
        public string textimg;
        public string icon;
    }

    /// <summary>
    /// An array of representative HTML colors of the associated content. 
    /// An application may fill any area of UI that requires a color with a value chosen by the distributor.
    /// If no colors are present, applications may choose not to fill a UI element at all, or use black or white as a replacement.
    /// </summary>
    public string[]               colors;

    /// <summary>
    /// With default Newtonsoft.Json settings these values are written as the numbers 0 to 2 and
    /// read from either the number or the member name.
    /// </summary>
    public enum FollowState
    {
        nolowing, following, notFollowable
    }

    /// <summary>
    /// Indicates the type of a tunable
    /// </summary>
    public ItemType               itemType;
    public enum ItemType
    {
        /// <summary>
        /// Indicates a hastag
        /// </summary>
        tag,

        /// <summary>
        /// Indicates a user or a profile
        /// </summary>
        user,

		/// <summary>
		/// Indicates a publisher
		/// </summary>
		publisher,

		/// <summary>
		/// Indicates nothing
		/// </summary>
		unknown,
    }

    /// <summary>
    /// textimg from assets
    /// </summary>
    public string textimg
    {
        get
        {
            // A missing "other" key raises KeyNotFoundException and a null assets raises
            // NullReferenceException; both end in the catch below and return an empty string.
            try
            {
                var source = assets["other"];
                // Prefers textimg and uses icon only when textimg is null, so an empty textimg is
                // returned as it is. For example, textimg null with icon "a.png" gives "a.png".
                return (source.textimg == null) ? source.icon : source.textimg;
            }
            catch
            {
                return "";
            }
        }
    }

    /// <summary>
    /// icon from assets
    /// </summary>
    public string icon
    {
        get
        {
            try
            {
                // Uses the same lookup as textimg but with no fallback, so a null icon is returned
                // as null.
                return assets["other"].icon;
            }
            catch
            {
                return "";
            }
        }
    }

    /// <summary>
    /// An optional string that is the basis of a full view tunable page. 
    /// Its presence means more than being able to show the page: its presence means that the content referenced by a branch ID has a tunable page associated with it. 
    /// An inclusive set of keys may serve as a common template for providing smart substitution so that the same app code can display the page for any such Tunable.
    /// 
    /// Ex.
    /// 
    /// meme.tunable.branchId = "#meme"
    /// meme.tunable.deepLink = "tunable://v2/branch/tabs/$(branchid)"
    /// 
    /// app.open("tunable://v2/branch/tabs/%23meme") ==> #meme tunable page
    /// 
    /// </summary>
    public string                 deepLink;

    /// <summary>
    /// An optional string that defines which tag a pivot owes it's existence to. This is, a spin off topic
    /// </summary>
    [JsonIgnore]
    public string pivot;


    [JsonIgnore]
    public Clip pivotClip;

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
    }

    /// <summary>
    /// Tunable is a struct, so this changes only the copy it is called on; calling it on a value
    /// returned by a property such as User.tunable leaves no lasting change.
    /// </summary>
    public void SetItemType(ItemType val)
    {
        this.itemType = val;
    }

    /// <summary>
    /// Default struct Equals compares strings by value but compares assets, colors and pivotClip by
    /// reference. Two tunables built separately with equal dictionaries are therefore unequal, and
    /// so are two reads of User.tunable, because each read builds a new dictionary.
    /// </summary>
    public static bool operator == (Tunable t1, Tunable t2)
    {
        return t1.Equals(t2);
    }

    public static bool operator != (Tunable t1, Tunable t2)
    {
        return !(t1.Equals(t2));
    }
}
