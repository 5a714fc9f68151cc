/*
 * Handles the phone-number step of sign-up. Submitting shows the waiting screen and asks the model
 * to send an SMS to its phone number. When the send result arrives, the waiting screen is
 * dismissed and, on success, the SMS code screen is shown. Other actions open the country code
 * picker or pop the navigation stack; the email and back actions do the same thing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welratra.UI.Loading;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupPhoneViewController : UIViewController, IActionWithIDEventHandler, ISubmitHandler
    {

        [SerializeField]
        private UIWelratraPhoneSMSCodeViewController m_PhoneSMSCodeViewController = null;
        [SerializeField]
        private UIWelratraCountryCodeController m_CountryCodeController = null;
        [SerializeField]
        private UIWelratraWaitingViewController m_WaitingViewController = null;

        private const string USE_EMAIL_TO_SIGNUP = "SIGNUP_EMAIL";
        private const string COUNTRY_CODE = "SIGNUP_COUNTRY_CODE";
        /// <summary>
        /// This is the same id string as the SMS code screen's back action.
        /// </summary>
        private const string BACK = "BACK_PHONE";

        private void Start()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberSMSSent += OnPhoneNumberSMSSent;
        }

        private void OnPhoneNumberSMSSent(Error error)
        {
            if (ParentViewController == null) return; // not shown: the profile's edit screens use the same model
            ParentViewController.DismissPresented(UITransitionStyle.UseEditorValue);
            // A non-null error leaves the user here to correct the number.
            if (error == null)
            {
                ParentViewController.Show(m_PhoneSMSCodeViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            }
        }

        private void OnUseEmailForSignUp()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        private void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        private void ShowCountryCode()
        {
            // Uses Show's default transition and presentation, unlike the other screens this
            // controller shows.
            ParentViewController.Show(m_CountryCodeController);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ParentViewController.Show(m_WaitingViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            // The model sends its own phoneNumber field, so the number and country must be set
            // before submit.
            SimpleSingleton<SignUpRequestModel>.Instance.VerifyPhoneNumber();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case USE_EMAIL_TO_SIGNUP:
                    {
                        OnUseEmailForSignUp();
                        break;
                    }
                case BACK:
                    {
                        OnBack();
                        break;
                    }
                case COUNTRY_CODE:
                    {
                        ShowCountryCode();
                        break;
                    }
            }
        }
    }
}
