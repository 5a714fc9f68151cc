/*
 * A player's state; the values follow the native player's, shifted up by one for NONE.
 */
namespace Norvanor.Player
{
    public enum PlayerState
    {
        NONE = 0,
        Idle = 1,
        Preparing = 2,
        Buffering = 3,
        Ready = 4,
        Ended = 5,
    }
}
