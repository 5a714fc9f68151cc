/*
 * The scene object through which views reach the app's models: the app's own state, catalogue search, and
 * playing a clip or a channel in the stream.
 */
namespace Welratra
{
    public class Models : Singleton<Models>
    {
        public AppModel AppModel { get; } = new AppModel();
        public SearchModel SearchModel { get; } = new SearchModel();
        public ClipPlaybackModel ClipModel { get; } = new ClipPlaybackModel();
        public ChannelModel ChannelModel { get; } = new ChannelModel();
    }
}
