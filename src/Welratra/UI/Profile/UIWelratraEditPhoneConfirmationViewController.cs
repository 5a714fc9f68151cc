/*
 * Phone-code confirmation step of the profile edit flow. Submitting sends the entered code through
 * the sign-up request model's EnterCode. When the model reports the code verified with no error,
 * the navigation pops back to the edit-profile screen. A BACK_PHONE action just pops this screen.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.UI;
using Welratra.UI.SignUp;

namespace Welratra.UI.Profile
{
    public class UIWelratraEditPhoneConfirmationViewController : UIViewController
        , IActionWithIDEventHandler
        , ISubmitHandler
    {
        [SerializeField] private UIWelratraEditProfileViewController m_EditProfileViewController = default;

        private const string BACK = "BACK_PHONE";

        void Start()
        {
            // Subscribed in Start and never removed in this class, so each verification result
            // reaches this handler.
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberCodeVerified += OnPhoneNumberCodeVerified;
        }

        void OnPhoneNumberCodeVerified(Error error)
        {
            // On error the screen stays open so the code can be entered again.
            if (error == null)
            {
                (ParentViewController as UINavigationController).PopTo(m_EditProfileViewController);
            }
        }

        void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            SimpleSingleton<SignUpRequestModel>.Instance.EnterCode();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            if (id == BACK)
            {
                OnBack();
                return;
            }
        }
    }
}
