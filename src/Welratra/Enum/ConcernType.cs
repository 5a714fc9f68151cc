namespace Welratra.Enum
{
    /*
     * What a reported concern is about, in the order the report screen lists them.
     */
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
