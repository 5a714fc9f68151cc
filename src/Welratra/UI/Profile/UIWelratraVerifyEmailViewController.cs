/*
 * Screen for confirming the email address: SEND_AGAIN asks the profile model to send the
 * verification email again, BACK pops this screen, and FINISH pops back to the edit profile
 * screen, removing every screen stacked above it.
 */
using UnityEngine;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraVerifyEmailViewController : UIViewController, IActionWithIDEventHandler
    {
        const string SEND_AGAIN = "SEND_AGAIN";
        const string FINISH = "FINISH";
        const string BACK = "BACK";

        [SerializeField]
        UIWelratraEditProfileViewController m_EditProfileViewController;

        void OnSendAgain()
        {
            SimpleSingleton<EditProfileModel>.Instance.SendVerificationEmail();

        }

        void OnBack()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).Pop();
        }

        void OnFinish()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).PopTo(m_EditProfileViewController);
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case SEND_AGAIN:
                    OnSendAgain();
                    break;

                case BACK:
                    OnBack();
                    break;

                case FINISH:
                    OnFinish();
                    break;

                default:
                    break;
            }
        }
    }
}
