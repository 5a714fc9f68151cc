/*
 * Holds optional counts for a clip or user; each count is nullable so that a missing value stays
 * null instead of becoming zero.
 */
using System.Runtime.Serialization;

/// <summary>
/// General media statistics of a clip.
/// </summary>
public struct Stats : ISerializable
{
	/// <summary>
	/// Number of clips present
	/// </summary>
    public int? clipsCount;

	/// <summary>
	/// Number of people who watched the clip
	/// </summary>
    public int? audienceCount;

	/// <summary>
	/// Number of times the clip has been watched
	/// </summary>
    public int? watchesCount;

	/// <summary>
	/// Number of times the clip has been boosted
	/// </summary>
    public int? boostsCount;


    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Each count is written under its own field name with type int?, so a null count is stored
        // as a null entry rather than skipped.
        info.AddValue("clipsCount",     this.clipsCount,    typeof(int?));
        info.AddValue("audienceCount",  this.audienceCount, typeof(int?));
        info.AddValue("watchesCount",   this.watchesCount,  typeof(int?));
        info.AddValue("boostsCount",    this.boostsCount,   typeof(int?));
    }
}
