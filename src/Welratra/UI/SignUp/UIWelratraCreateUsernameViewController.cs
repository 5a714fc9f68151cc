/*
 * Handles the username step. Submitting shows the waiting screen and asks SignUpRequestModel
 * whether the username is free. If it is, the model sends the create-user request; when that
 * answers, the waiting screen is dismissed and, on success, the notification screen is shown. A
 * taken username only dismisses the waiting screen. The BACK_USERNAME action pops the navigation
 * stack.
 */
using Welratra.UI.Loading;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraCreateUsernameViewController : UIViewController, ISubmitHandler, IActionWithIDEventHandler
    {

        private const string BACK = "BACK_USERNAME";

        [SerializeField]
        private UIWelratraNotificationViewController m_NotificationViewController = null;
        [SerializeField]
        private UIWelratraWaitingViewController m_WaitingViewController = null;

        private void Start()
        {
            // Both subscriptions stay on the shared model for this object's life.
            SimpleSingleton<SignUpRequestModel>.Instance.onUsernameAvailableResponseReceived += OnUsernameAvailableResponseReceived;
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpResponseReceived += OnSignUpResponseReceived;
        }

        private void OnUsernameAvailableResponseReceived(bool isAvailable)
        {
            if (isAvailable)
            {
                SimpleSingleton<SignUpRequestModel>.Instance.SendCreateUserRequest();
            }
            else
            {
                // Nothing else is shown, so the user stays on this screen to pick another name.
                ParentViewController.DismissPresented(UITransitionStyle.UseEditorValue);
            }
        }

        private void OnSignUpResponseReceived(Error error)
        {
            // The waiting screen is dismissed whatever the result; on an error the user stays
            // here.
            ParentViewController.DismissPresented(UITransitionStyle.UseEditorValue);
            if (error == null)
            {
                ParentViewController.Show(m_NotificationViewController);
            }
        }

        private void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ParentViewController.Show(m_WaitingViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            SimpleSingleton<SignUpRequestModel>.Instance.CheckUsernameAvailable();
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
