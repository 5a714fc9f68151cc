/*
 * Collects the new password: Done calls the profile model's ChangePasssword, the result arrives
 * through onPasswordChanged subscribed in Start, and BACK dismisses the screen.
 */
using UnityEngine;
using Framework.UI;
using Framework.EventSystems;

namespace Welratra.UI.Profile
{
    public class UIWelratraEnterNewPasswordViewController : UIViewController, IActionWithIDEventHandler, IDoneEventHandler
    {
        const string BACK = "BACK";

        [SerializeField]
        UIWelratraEditProfileViewController m_EditProfileViewController;

        private void Start()
        {
            SimpleSingleton<EditProfileModel>.Instance.onPasswordChanged += OnPasswordChanged;
        }

        private void OnPasswordChanged(Error error)
        {
            // On success the navigation controller is taken from the parent's parent, because this
            // screen is shown by the current-password screen rather than pushed directly, and it
            // pops back to the edit profile screen; on error nothing changes.
            if (error == null)
            {
                (ParentViewController.ParentViewController as UINavigationController).PopTo(m_EditProfileViewController);
            }
        }

        void OnBack()
        {
            Dismiss();
        }

        public void OnDone(WDBaseEventData data)
        {
            SimpleSingleton<EditProfileModel>.Instance.ChangePasssword();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case BACK:
                    OnBack();
                    break;

                default:
                    break;
            }
        }
    }
}
