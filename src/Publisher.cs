/*
 * Describes the publisher shown with a clip: numeric and creator IDs, a name, a thumbnail, a
 * source link and analytics ID, badge settings and an optional Tunable. As a struct it is copied
 * on assignment, so each Clip holds its own copy and editing one copy leaves the others unchanged.
 * GetObjectData adds nothing to the SerializationInfo.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

/// <summary>
/// Representation of a publisher used in Clip. 
/// This typically shows up at the footer of a card.
/// Publisher objects obtained from a Headend Server "clips.get" response have these keys.
/// </summary>
public struct Publisher : ISerializable
{
    public int id;
    public string creatorId;

    /// <summary>
    /// Required. The publisher's name. Always a valid string.
    /// </summary>
    public string name;

    /// <summary>
    /// Optional. If non-null, a URL to a thumbnail image to use to iconify the publisher. The largest image dimension will be less than the area of 110,000.
    /// </summary>
    public string thumbnailImg;

    /// <summary>
    /// Optional. If non-null, a URL (taken to the operating system's default external handler) that can take the user to the "home" website of the Publisher.
    /// </summary>
    public string source;

    
    /// <summary>
    /// Optional string for collecting analytics about a certain creator
    /// eg: youtube video ID
    /// </summary>
    public string sourceId;

    /// <summary>
    /// Optional. If true, show a small logo to the right of the Publisher name in the footer area.
    /// </summary>
    public bool useCustomBadge;

    /// <summary>
    /// Optional. If present, show a small logo to the right of the Publisher name in the footer area.
    /// </summary>
    
    public string badge;
    /// <summary>
    /// badgeUrl and badgeTitle sit beside badge and are filled independently of the useCustomBadge
    /// flag.
    /// </summary>
    public string badgeUrl;
    public string badgeTitle;

    /// <summary>
    /// tunable is an auto-property rather than a field; Newtonsoft.Json fills public properties
    /// that have setters, so a JSON "tunable" key still populates it.
    /// </summary>
    public Tunable? tunable { get; set; }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
    }
}
