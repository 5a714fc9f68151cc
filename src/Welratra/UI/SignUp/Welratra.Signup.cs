/*
 * Entry controller of the sign-up flow; it maps action ids from its views to steps. Email sign-up
 * opens the email controller, sign-in pops back, and the Facebook or guest choices end in a
 * request on LoginRequestModel. Each request path attaches OnResponseReceived just before sending,
 * and the handler detaches itself, so one response is handled per request. A successful response
 * pops back to the stream controller. An unknown-username error opens the create-username
 * controller with the password field hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Welratra.UI.Login;
using Welratra.Analytics;
using Framework.UI;
using Framework.EventSystems;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupViewController : UIViewController, IActionWithIDEventHandler
    {
        [SerializeField] private UIWelratraSignupEmailViewController m_SignupEmailViewController;
        [SerializeField] private UIWelratraLoginViewController m_SignInViewController;
        [SerializeField] private UIViewController m_StreamViewController;
        [SerializeField] private UIWelratraCreateUsernameViewController m_CreateUsernameViewController;

        private string _email;
        private string _phoneNumber;
        private string _username;
        private string _password;

        /// <summary>
        /// Set only by the guest action. It lets a successful response pop to the stream even
        /// though the user is anonymous.
        /// </summary>
        private bool _explicitAnonymousUserRequested;

        private const string SIGNUP = "SIGNUP";
        private const string CONTINUE_WITH_FACEBOOK = "CONTINUE_WITH_FACEBOOK";
        private const string SIGNIN_INSTEAD = "SIGNIN_INSTEAD";
        private const string SIGNIN_AS_GUEST = "SIGNIN_AS_GUEST";

        /// <summary>
        /// Ids that match none of the four constants are ignored.
        /// </summary>
        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case SIGNUP:
                    OnSignUpWithEmail();
                    break;

                case CONTINUE_WITH_FACEBOOK:
                    OnSignUpWithFacebook();
                    break;

                case SIGNIN_INSTEAD:
                    OnSignInInstead();
                    break;

                case SIGNIN_AS_GUEST:
                    _explicitAnonymousUserRequested = true;
                    OnSignInAsAnonymous();
                    Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("registration_skip", false);
                    break;
            }
        }

        public override void OnViewDidAppear()
        {
            base.OnViewDidAppear();
            Screen.orientation = ScreenOrientation.Portrait;
            // Facebook is initialised each time this view appears.
            Singleton<FacebookManager>.Instance.Init(null);
        }

        private void OnResponseReceived(Error error)
        {
            SimpleSingleton<LoginRequestModel>.Instance.onResponseReceived -= OnResponseReceived;
            if (error == null)
            {
                // Pops only when a user id is stored and the user is either not anonymous or asked
                // for guest access. For example, a guest tap with USER_ID stored pops, while an
                // anonymous user who made no guest tap stays here.
                if (PlayerPrefs.HasKey("USER_ID") && (_explicitAnonymousUserRequested || !LoginManager.Instance.isAnonymousUser))
                {
                    Debug.Log("#OK");
                    (ParentViewController as UINavigationController).PopTo(m_StreamViewController, UITransitionStyle.DoNotAnimate);
                }
            }
            else
            {
                Debug.Log("OnResponse, Error: " + error.localizedString.key);
                if (error.localizedString.key == "UNKNOWN USERNAME")
                {
                    Debug.Log("Error: " + error.localizedString.key + ", " + error.localizedString.comment);
                    // With showPassword false, the create-username form hides its password field
                    // and lets a username alone enable its button.
                    ParentViewController.Show(m_CreateUsernameViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                    SimpleSingleton<SignUpRequestModel>.Instance.showPassword = false;
                }
            }
        }

        private void OnSignUpWithFacebook()
        {
            Singleton<FacebookManager>.Instance.onLogin += OnFacebookLogin;
            Singleton<FacebookManager>.Instance.LogInWithFacebook();
        }

        private void OnFacebookLogin(bool status)
        {
            // Detached first, so one tap handles one login result.
            Singleton<FacebookManager>.Instance.onLogin -= OnFacebookLogin;
            if (status)
            {
                Debug.Log("Success, LoggedIn to facebook");
                SimpleSingleton<LoginRequestModel>.Instance.onResponseReceived += OnResponseReceived;
                // Sends the Facebook user id, access token and app id to the backend login.
                // OnResponseReceived is attached before sending so the reply is not missed.
                SimpleSingleton<LoginRequestModel>.Instance.SendFacebookLoginRequest(Singleton<FacebookManager>.Instance.facebookUserID, Singleton<FacebookManager>.Instance.accessTokenString, Singleton<FacebookManager>.Instance.facebookAppID);
            }
            else
            {
                Debug.Log("Failed to login to facebook");
            }
        }

        private void OnSignUpWithEmail()
        {
            ParentViewController.Show(m_SignupEmailViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
        }

        /// <summary>
        /// The parent must be a UINavigationController for this pop.
        /// </summary>
        private void OnSignInInstead()
        {
            (ParentViewController as UINavigationController).Pop(UITransitionStyle.DoNotAnimate);
        }

        private void OnSignInAsAnonymous()
        {
            SimpleSingleton<LoginRequestModel>.Instance.onResponseReceived += OnResponseReceived;
            SimpleSingleton<LoginRequestModel>.Instance.SendAnonymousRequest();
        }
    }
}
