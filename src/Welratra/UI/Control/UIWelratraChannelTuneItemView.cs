/*
 * Welratra variant of the channel tune item, adding nothing to UIChannelTuneItemView.
 */
using Framework.UI;
using Welratra.UI.Channel;

namespace Welratra.UI.Control
{
    public class UIWelratraChannelTuneItemView : UIChannelTuneItemView { }
}
