/*
 * Plays a clip in the stream, as a deep link to it does.
 */
namespace Welratra
{
    public class ClipPlaybackModel
    {
        public void PlayClip(string clipId)
        {
            SessionManager.Instance.HandleCommand(Command.CreatePlayClipCommand(clipId));
        }
    }
}
