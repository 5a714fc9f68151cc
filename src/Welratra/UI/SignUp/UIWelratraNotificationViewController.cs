/*
 * Final sign-up screen. Its CONTINUE and SKIP actions both pop the navigation stack back to the
 * stream screen set in the inspector, so they behave the same. Other action ids are ignored.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;

namespace Welratra.UI.SignUp
{
    public class UIWelratraNotificationViewController : UIViewController, IActionWithIDEventHandler
    {

        private const string CONTINUE = "CONTINUE";
        private const string SKIP = "SKIP";

        [SerializeField]
        private UIViewController m_StreamViewController = null;

        private void OnSkip()
        {
            (ParentViewController as UINavigationController).PopTo(m_StreamViewController);
        }

        private void OnContinue()
        {
            (ParentViewController as UINavigationController).PopTo(m_StreamViewController);
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case CONTINUE:
                    {
                        OnContinue();
                        break;
                    }
                case SKIP:
                    {
                        OnSkip();
                        break;
                    }
            }
        }
    }
}
