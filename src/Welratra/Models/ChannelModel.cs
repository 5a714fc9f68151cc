/*
 * Plays a channel in the stream, as a deep link to it does.
 */
namespace Welratra
{
    public class ChannelModel
    {
        public void PlayChannel(string branchId)
        {
            SessionManager.Instance.HandleCommand(Command.CreatePlayBranchCommand(branchId));
        }
    }
}
