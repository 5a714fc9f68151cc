/*
 * Subclass of the modal channel selection controller that adds no members.
 */
using Framework.UI;

namespace Welratra.UI
{

    public class UIWelratraModalChannelSelectViewController : UIModalChannelSelectViewController
    {
    }
}
