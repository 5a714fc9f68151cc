/*
 * Controls the login screen flow. A password submit from the form shows the waiting screen and
 * sends the request. Facebook sign-in first logs in through FacebookManager and then sends a
 * Facebook login request. Both paths subscribe OnResponseReceived just before sending and drop it
 * on the first answer. Success pops the navigation stack back to the stream controller. Failure
 * pops back to this screen and, for an unknown-user LoginError, pushes the username creation
 * screen. The other action IDs open sign-up or the account recovery URL.
 */
using UnityEngine;
using Framework.UI;
using Framework.EventSystems;
using UnityEngine.EventSystems;
using Welratra.UI.SignUp;
using Welratra.UI.Loading;
using UnityEngine.Events;
using System;

namespace Welratra.UI.Login
{
    public class UIWelratraLoginViewController : UIViewController, IActionWithIDEventHandler, ISubmitHandler
    {
        /// <summary>
        /// These strings must equal the IDs that the screen's action buttons send to
        /// OnActionWithID.
        /// </summary>
        private const string SIGNIN_TO_FACEBOOK = "SIGNIN_TO_FACEBOOK";
        private const string SIGNUP_INSTEAD = "SIGNUP_INSTEAD";
        private const string NEED_HELP = "NEED_HELP";
        [SerializeField] UIViewController m_StreamViewController;
        [SerializeField] UIWelratraSignupViewController m_SignupViewController;
		[SerializeField] UIWelratraWaitingViewController m_LoadingViewController;
		[SerializeField] UIWelratraCreateUsernameViewController m_CreateUsernameViewController;


        void Start() {
            // FacebookManager is initialised on start so it is ready before a sign-in action
            // arrives.
            FacebookManager.Instance.Init();
        }

        public override void OnViewDidAppear()
        {
            base.OnViewDidAppear();

            // Set orientation to portrait
            if (!AndroidTvChecker.IsAndroidOrFireTv())
            {
                    Screen.orientation = ScreenOrientation.Portrait;
            }
        }

        void OnResponseReceived(Error error)
        {
            // Unsubscribing first makes this a one-shot handler: each request subscribes it
            // afresh, so responses to unrelated requests do not drive this navigation.
            LoginRequestModel.Instance.onResponseReceived -= OnResponseReceived;

            if (error == null)
            {
                // Successful log in, let transition to page
                (this.ParentViewController as UINavigationController).PopTo(m_StreamViewController);
                return;
            }

            // Failed: the waiting screen goes, the form shows the error
            (this.ParentViewController as UINavigationController).PopTo(this);
            // Only a LoginError of type unknownUser leads further; any other error leaves the form
            // showing, and the form displays that error through the same event.
            if (error is LoginService.LoginError)
            {
                if((error as LoginService.LoginError).type == LoginService.LoginError.Type.unknownUser)
                {
                    Debug.Log("UIWelratraLoginViewController: New user will start create user flow");
                    // Start a user name creation
					(this.ParentViewController as UINavigationController).Push(m_CreateUsernameViewController);

					// Set this to false to tell create passowrd to hide visibility toggle
					SignUpRequestModel.Instance.showPassword = false;
				}
            }
        }

        void OnSignInWithFacebookAction()
        {		
		    FacebookManager.Instance.onLogin += OnFacebookLogin;
			FacebookManager.Instance.LogInWithFacebook();
        }

        void OnFacebookLogin(bool status)
        {
			// Removed on entry so each LogInWithFacebook call is answered exactly once.
			FacebookManager.Instance.onLogin -= OnFacebookLogin;

			if (status)
		    {
				Debug.LogFormat("Success, LoggedIn to facebook with user id {0}, app id {1}, email ID {2}"
					,FacebookManager.Instance.facebookUserID
					,FacebookManager.Instance.facebookAppID
					,FacebookManager.Instance.emailID);

				// Subscribing before the send means a response delivered during the call is not
				// missed.
				LoginRequestModel.Instance.onResponseReceived += OnResponseReceived;
				LoginRequestModel.Instance.SendFacebookLoginRequest(FacebookManager.Instance.facebookUserID
					, FacebookManager.Instance.accessTokenString
					, FacebookManager.Instance.facebookAppID);
		    }
		    else
		    {
				// A failed Facebook sign-in only logs, and the screen stays as it is.
				Debug.Log("Failed to login to facebook");
		    }
        }

		void OnNeedHelpAction()
		{            
            Application.OpenURL(NetworkConnection.Instance.accountRecoveryURL);
		}

        void OnSignUpAction()
        {
            // Show is used here instead of Push, so how the sign-up screen joins the navigation is
            // left to the parent controller.
            this.ParentViewController.Show(m_SignupViewController);
        }

        #region IActionWithIDEventHandler Implement

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            // IDs not listed here are ignored.
            switch (id)
            {
                case SIGNIN_TO_FACEBOOK: OnSignInWithFacebookAction();
                    break;
                case SIGNUP_INSTEAD: OnSignUpAction();
                    break;
                case NEED_HELP: OnNeedHelpAction();
                    break;
            }
        }

        #endregion

        #region ISubmitHandler implementations
        public void OnSubmit(BaseEventData eventData)
        {
			// The waiting screen goes up before the request so it covers the form;
			// OnResponseReceived later pops past it, either to the stream or back to this screen.
			this.ParentViewController.Show(m_LoadingViewController);
            // Precondition: eventData must be LoginData, as the form's FireEvent sends; any other
            // type makes data null here.
            LoginData data = (eventData as LoginData);
			LoginRequestModel.Instance.onResponseReceived += OnResponseReceived;
			LoginRequestModel.Instance.SendLoginRequest(data.userID, data.password);
        }
        #endregion
    }
}
