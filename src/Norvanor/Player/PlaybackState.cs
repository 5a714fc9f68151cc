/*
 * Whether a player plays, is paused or stopped.
 */
namespace Norvanor.Player
{
    public enum PlaybackState
    {
        NONE,
        Playing,
        Paused,
        Stopped,
    }
}
