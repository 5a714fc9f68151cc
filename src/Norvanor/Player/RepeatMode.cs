/*
 * A player's repeat mode, with the native player's values.
 */
namespace Norvanor.Player
{
    public enum RepeatMode
    {
        Off = 0,
        One = 1,
        All = 2,
    }
}
