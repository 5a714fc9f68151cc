/*
 * Handles the SMS code step. Submitting shows the waiting screen and asks the model to verify the
 * entered code for its phone number. The verification result dismisses the waiting screen and, on
 * success, shows the create-username screen. The BACK_PHONE action pops the navigation stack.
 */
using Welratra.UI.Loading;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraPhoneSMSCodeViewController : UIViewController, IActionWithIDEventHandler, ISubmitHandler
    {

        private const string BACK = "BACK_PHONE";

        [SerializeField]
        private UIWelratraCreateUsernameViewController m_CreateUsernameViewController = null;
        [SerializeField]
        private UIWelratraWaitingViewController m_WaitingViewController = null;

        private void Start()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberCodeVerified += OnPhoneNumberCodeVerified;
        }

        private void OnPhoneNumberCodeVerified(Error error)
        {
            if (ParentViewController == null) return; // not shown: the profile's edit screens use the same model
            ParentViewController.DismissPresented(UITransitionStyle.UseEditorValue);
            // A non-null error leaves the user on this screen with no message shown from here.
            if (error == null)
            {
                ParentViewController.Show(m_CreateUsernameViewController);
            }
        }

        private void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ParentViewController.Show(m_WaitingViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            // The model sends its own code and phoneNumber fields, so both must be filled before
            // submit.
            SimpleSingleton<SignUpRequestModel>.Instance.EnterCode();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            if (id == BACK)
            {
                OnBack();
            }
        }
    }
}
