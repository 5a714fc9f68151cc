/*
 * Holds a user's profile, social counts, stats and clips as read from JSON, where id comes from
 * the "userid" key. channelname and tunable are computed on every read from username, name, avatar
 * and isChannel. They have no setters, so JSON reading never fills them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Representation of a headend user.
/// </summary>
public class User
{
    /// <summary>
    /// Internal user id
    /// </summary>
    [JsonProperty("userid")]
    public int id;

    /// <summary>
    /// Is unique.
    /// </summary>
    public string username;

    /// <summary>
    /// Is mandatory.
    /// </summary>
    public string name;

    /// <summary>
    /// Points to the URL of an avatar image we want to attach to this ChannelUser. 
    /// Not changeable via API calls. Can be proudly displayed to the user for equalization with other user objects.
    /// </summary>
    public string avatar;

    /// <summary>
    /// Indicates whether the Channel Owner is verified as being truly representative of the associated channel. 
    /// Pass this boolean up to the App inside the ChannelUser structure.
    /// </summary>
    public bool? verified;

    /// <summary>
    /// Blurb of text giving more information about this user.
    /// </summary>
    public string bio;

    public bool? isChannel;

    public string contactId;

    public bool? blocked;


    public string shareURL;
    /// <summary>
    /// Not nullable, so a user without this key gets the first FollowState member, nolowing.
    /// </summary>
    public Tunable.FollowState followState;


    public int?[] followers;
    public int?[] following;

    public int? followerCount;
    public int? followingCount;

    public Stats? stats;

    /// <summary>
    /// Optional. 
    /// If not-null, a list of ChannelActivity objects to try and display when viewing the channel.
    /// </summary>
    public UserActivity[] activities;
    public string[] clipDisplayOrder;
    public IDictionary<string, Clip> clips;
    public Clip[] boosts;


    private Tunable _tunable;

    public string channelname
    {
        get
        {
            // For a channel this prefers name and falls back to username when name is null;
            // otherwise it always returns username. For example, isChannel true, name null and
            // username "bob" give "bob", and a null isChannel counts as false.
            return (isChannel ?? false) ? name ?? username : username;
        }
    }

    public Tunable tunable
    {
        get
        {
            // Builds a new Tunable on every read, overwriting _tunable, with branchId "@" plus
            // username, the avatar as the "other" icon and itemType user. For example, username
            // "amy" gives "@amy", and a null username gives "@".
            _tunable = new Tunable
            {
                branchId = "@" +  username,
                assets = new Dictionary<string, Tunable.ImageSource>()
                    {
                        { "other"   ,  new Tunable.ImageSource() { icon = avatar } }
                    },
                tagline = this.name,
                title = this.username,
                itemType = Tunable.ItemType.user,
            };
            return _tunable;
        }
    }
}
