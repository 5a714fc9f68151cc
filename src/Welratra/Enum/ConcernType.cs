/*
 * What a reported concern is about, in the order the report screen lists them.
 */
namespace Welratra.Enum
{
    public enum ConcernType
    {
        Bug = 0,
        Spam,
        Offensive,
        Harassment,
        VideoNotAvailable,
        VideoCantLoad
    }
}
