/*
 * Email-change screen. Submitting asks the shared sign-up request model to check whether the
 * entered email is available. When the model reports the email as available, the screen shows the
 * verify-email controller and copies that email into the edit-profile model. Back pops this screen
 * off the parent navigation controller.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Welratra.UI.Profile
{
    public class UIWelratraEditEmailViewController : Framework.UI.UIViewController
        , IActionWithIDEventHandler
        , ISubmitHandler
    {
        [SerializeField] private UIWelratraVerifyEmailViewController m_VerifyEmailViewController = default;

        private const string BACK = "BACK_EMAIL";

        void Start()
        {
            // The handler is attached in Start and kept for the controller's lifetime, so
            // availability responses are handled even while another screen is on top.
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.onCheckEmailResponseReceived += OnCheckEmailResponseReceived;
        }

        void OnCheckEmailResponseReceived(bool isAvailable)
        {
            // An unavailable email changes nothing here, and the user stays on this screen.
            if (isAvailable)
            {
                ParentViewController.Show(m_VerifyEmailViewController);
                SimpleSingleton<EditProfileModel>.Instance.email = SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.email;
            }
        }

        void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Only triggers the check. The result arrives later through
            // OnCheckEmailResponseReceived.
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.CheckEmailAvailable();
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
