/*
 * The channel selection's tuner: its channels in a row.
 */
using Framework.UI;

namespace Welratra.UI.Control
{
    public class UIWelratraTunableView : UITunableView
    {
    }
}
