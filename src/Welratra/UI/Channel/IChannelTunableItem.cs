/*
 * An item that shows a channel.
 */
namespace Welratra.UI.Channel
{
    public interface IChannelTunableItem
    {
        Tunable Tunable { get; }
    }
}
