/*
 * Handles the email step of sign-up. Submitting shows the loading screen and has the model check
 * the typed email. A free email dismisses loading, turns password visibility on and shows the
 * create-username screen; a taken one only dismisses loading. Other actions switch to phone
 * sign-up, open the terms URL, or pop back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welratra.UI;
using Welratra.UI.Loading;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupEmailViewController : UIViewController, IActionWithIDEventHandler, ISubmitHandler
    {

        [SerializeField]
        private UIWelratraCreateUsernameViewController m_CreateUsernameViewController = null;
        [SerializeField]
        private UIWelratraSignupPhoneViewController m_SignupPhoneViewController = null;
        [SerializeField]
        private UIWelratraWaitingViewController m_LoadingViewController = null;

        private const string USE_PHONE_TO_SIGNUP = "SIGNUP_PHONE";
        private const string TERMS_AND_CONDITION = "TERMS_AND_CONDITION";
        private const string BACK = "BACK_EMAIL";

        private void Start()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onCheckEmailResponseReceived += OnCheckEmailResponseReceived;
        }

        private void OnCheckEmailResponseReceived(bool isAvailable)
        {
            if (ParentViewController == null) return; // not shown: the profile's edit screens use the same model
            ParentViewController.DismissPresented(UITransitionStyle.UseEditorValue);
            if (isAvailable)
            {
                // The setter raises onPasswordFieldToggleVisibility before the username screen is
                // shown.
                SimpleSingleton<SignUpRequestModel>.Instance.showPassword = true;
                ParentViewController.Show(m_CreateUsernameViewController);
            }
        }

        private void OnUsePhoneForSignUp()
        {
            // Listeners to onSignUpUI are told before the phone screen appears.
            SimpleSingleton<SignUpRequestModel>.Instance.showSignUpUI = true;
            ParentViewController.Show(m_SignupPhoneViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
        }

        private void OnTermsAndCondition()
        {
            // The URL comes from NetworkConnection.
            Application.OpenURL(NetworkConnection.Instance.termsAndConditionURL);
        }

        private void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ParentViewController.Show(m_LoadingViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            // The model checks its own email field, so that field must be set before submit.
            SimpleSingleton<SignUpRequestModel>.Instance.CheckEmailAvailable();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            // Unknown ids fall through and are ignored.
            switch (id)
            {
                case USE_PHONE_TO_SIGNUP:
                    {
                        OnUsePhoneForSignUp();
                        break;
                    }
                case TERMS_AND_CONDITION:
                    {
                        OnTermsAndCondition();
                        break;
                    }
                case BACK:
                    {
                        OnBack();
                        break;
                    }
            }
        }
    }
}
