/*
 * The answer of a player asked to buffer ahead.
 */
namespace Norvanor.Player
{
    public enum BufferReturnCode
    {
        NotSupported,
    }
}
