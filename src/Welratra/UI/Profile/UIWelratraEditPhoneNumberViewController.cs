/*
 * Phone-number entry step of the profile edit flow. Submitting asks the sign-up request model to
 * send a verification SMS, and on success the confirmation screen is shown. Actions open the
 * country-code picker or go back. A private flag tracks whether the code was verified. Whenever a
 * child controller is dismissed and that flag is set, this screen removes its verification handler
 * and dismisses itself as well.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraEditPhoneNumberViewController : Framework.UI.UIViewController
        , IActionWithIDEventHandler
        , ISubmitHandler
    {
        [SerializeField] private UIWelratraEditPhoneConfirmationViewController m_EditPhoneNumberConfirmationViewController = default;
        [SerializeField] private UIWelratraCountryCodeController m_UIWelratraCountryCodeController = default;

        private const string USE_EMAIL_TO_SIGNUP = "SIGNUP_EMAIL";
        private const string COUNTRY_CODE = "SIGNUP_COUNTRY_CODE";
        private const string BACK = "BACK_PHONE";
        /// <summary>
        /// True once a code verification has succeeded; reset to false each time a new SMS is sent
        /// successfully.
        /// </summary>
        private bool _phoneNumberCodeVerified = false;

        void Start()
        {
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.onPhoneNumberSMSSent += OnPhoneNumberSMSSent;
        }

        void OnPhoneNumberSMSSent(Error error)
        {
            if (error == null)
            {
                // Clears the flag so that a new SMS starts a fresh verification before the
                // confirmation screen is shown.
                _phoneNumberCodeVerified = false;
                ParentViewController.Show(m_EditPhoneNumberConfirmationViewController);
            }
        }

        void OnPhoneNumberCodeVerified(Error error)
        {
            if (error == null)
            {
                _phoneNumberCodeVerified = true;
            }
        }

        void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        void ShowCountryCode()
        {
            ParentViewController.Show(m_UIWelratraCountryCodeController);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Starts sending the SMS. The result arrives through OnPhoneNumberSMSSent.
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.VerifyPhoneNumber();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            if (id == BACK)
            {
                OnBack();
                return;
            }
            if (id == COUNTRY_CODE)
            {
                ShowCountryCode();
                return;
            }
        }

        /// <summary>
        /// Runs after each child is dismissed, including the country-code picker. While the flag is
        /// false, this screen stays open.
        /// </summary>
        public override void ChildDidDismiss(UIViewController child)
        {
            base.ChildDidDismiss(child);
            Debug.LogFormat("Child {0} dismissed", child.gameObject.name);
            if (_phoneNumberCodeVerified)
            {
                SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.onPhoneNumberCodeVerified -= OnPhoneNumberCodeVerified;
                Dismiss();
            }
        }
    }
}
