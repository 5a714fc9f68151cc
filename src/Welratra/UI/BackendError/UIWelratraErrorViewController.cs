/*
 * Controller for the backend error screen; it adds nothing to UIViewController.
 */
using SRF;
using Framework.UI;

namespace Welratra.UI.BackendError
{
    public class UIWelratraErrorViewController : UIViewController
    {
    }
}
