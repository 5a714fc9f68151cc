/*
 * Asks for the current password before a password change. The Done event calls the profile model's
 * VerfiyPassword, and the result, delivered through the model's onPasswordVerified event
 * subscribed in Start, opens the new password screen only when there is no error and the check
 * passed; otherwise the screen stays. BACK dismisses this screen.
 */
using UnityEngine;
using Framework.UI;
using Framework.EventSystems;

namespace Welratra.UI.Profile
{
    public class UIWelratraEnterCurrentPasswordViewController : UIViewController, IActionWithIDEventHandler, IDoneEventHandler
    {
        const string BACK = "BACK";

        [SerializeField]
        UIWelratraEnterNewPasswordViewController m_EnterNewPasswordViewController;

        private void Start()
        {
            SimpleSingleton<EditProfileModel>.Instance.onPasswordVerified += OnPasswordVerified;
        }

        private void OnPasswordVerified(bool isVerfied, Error error)
        {
            if (error == null && isVerfied)
            {
                Show(m_EnterNewPasswordViewController);
            }
        }

        void OnBack()
        {
            Dismiss();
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

        public void OnDone(WDBaseEventData data)
        {
            SimpleSingleton<EditProfileModel>.Instance.VerfiyPassword();
        }
    }
}
