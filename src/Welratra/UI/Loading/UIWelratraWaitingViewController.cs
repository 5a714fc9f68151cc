/*
 * Empty view controller used as a waiting screen, for example while the TV profile screen signs
 * out.
 */
namespace Welratra.UI.Loading {
    public class UIWelratraWaitingViewController : Framework.UI.UIViewController
    {
    }
}
