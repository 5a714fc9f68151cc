/*
 * Edit-profile screen controller that turns button action ids into navigation and into calls on
 * the shared EditProfileModel and FacebookManager singletons. OnActionWithID dispatches each known
 * id to a handler, and most handlers show a child controller through the parent controller.
 * Sign-out is asynchronous: the waiting screen is shown, a one-shot logout handler is attached and
 * the model's LogOut runs, and the handler later dismisses the waiting screen and returns to the
 * master player on success. A profile picture camera object is created each time the view appears
 * and destroyed when it disappears.
 */
using UnityEngine;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraEditProfileViewController : UIViewController, IActionWithIDEventHandler
    {
        /// <summary>
        /// Action ids received in OnActionWithID; the switch compares strings, so each must match
        /// the id the UI sends exactly.
        /// </summary>
        const string DONE = "DONE";
        const string EDIT_EMAIL = "EDIT_EMAIL";
        const string EDIT_PHONE_NUMBER = "EDIT_PHONE_NUMBER";
        const string SIGNIN_WITH_FACEBOOK = "SIGNIN_WITH_FACEBOOK";
        const string RESET_PASSWORD = "RESET_PASSWORD";
        const string SIGN_OUT = "SIGN_OUT";
        const string BIRTHDAY = "BIRTHDAY";
        const string VERIFY_EMAIL = "VERIFY_EMAIL";

        [SerializeField]
        private UIWelratraEditPhoneNumberViewController m_EditPhoneNumberViewController;
        [SerializeField]
        private UIWelratraEditEmailViewController m_EditEmailViewController;
        [SerializeField]
        private UIWelratraVerifyEmailViewController m_VerifyEmailViewController;
        [SerializeField]
        private UIWelratraEnterCurrentPasswordViewController m_EnterCurrentPasswordViewController;
        [SerializeField]
        private UIWelratraMasterPlayerViewController m_MasterPlayerViewController;
        [SerializeField]
        private Welratra.UI.Loading.UIWelratraWaitingViewController m_WaitingViewController;

        [SerializeField]
        GameObject m_ProfilePictureCameraPrefab;
        /// <summary>
        /// Camera instance owned by this controller while it is visible; null until the first
        /// appearance.
        /// </summary>
        GameObject _profilePictureCamera;

        private void Start()
        {
            // The login handler is attached before Init so that a login result raised once
            // initialisation starts still reaches OnLogin.
            Singleton<FacebookManager>.Instance.onLogin += OnLogin;
            Singleton<FacebookManager>.Instance.Init(null);
        }

        public override void OnViewDidAppear()
        {
            // A new camera is instantiated on every appearance and destroyed in
            // OnViewDidDisappear, so appear and disappear must alternate for only one copy to
            // exist.
            _profilePictureCamera = Instantiate(m_ProfilePictureCameraPrefab);
        }

        public override void OnViewDidDisappear()
        {
            if (_profilePictureCamera != null) Destroy(_profilePictureCamera);
        }

        private void OnLogin(bool isLoggedIn)
        {
            if (ParentViewController == null) return; // not shown: a Facebook sign-in from another screen
            if(isLoggedIn)
            {
                Debug.LogFormat("Success, LoggedIn to facebook with user id {0}, app id {1}, email ID {2}"
                    ,  Singleton<FacebookManager>.Instance.facebookUserID
                    , Singleton<FacebookManager>.Instance.facebookAppID
                    ,  Singleton<FacebookManager>.Instance.emailID);

                // Only a successful login touches the profile model; a failed one is just logged.
                SimpleSingleton<EditProfileModel>.Instance.UpdateFacebookCredentials();
            }
            else
            {
                Debug.Log("Failed to login to facebook");
            }
        }

        /// <summary>
        /// One-shot logout callback: it removes itself first so a later logout raised elsewhere
        /// does not run it again, then dismisses the presented waiting screen. Only when error is
        /// null does it pop back to the master player; on failure the user stays on this screen.
        /// </summary>
        private void OnLogout(Error error)
        {
            SimpleSingleton<EditProfileModel>.Instance.onLogout -= OnLogout;
            ParentViewController.DismissPresented();

            if (error == null)
            {
                (this.ParentViewController as Framework.UI.UINavigationController).PopTo(m_MasterPlayerViewController);
            }
        }

        void OnDone()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).Pop();
        }

        void OnEditEmail()
        {
            ParentViewController.Show(m_EditEmailViewController);
            // The phone number handler below does the same: both clear the sign-up request model's
            // showSignUpUI flag after showing their editor.
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.showSignUpUI = false;
        }

        void OnEditPhoneNumber()
        {
            ParentViewController.Show(m_EditPhoneNumberViewController);
            SimpleSingleton<Welratra.UI.SignUp.SignUpRequestModel>.Instance.showSignUpUI = false;
        }

        void OnSignInWithFacebook()
        {
            Singleton<FacebookManager>.Instance.LogInWithFacebook();
        }

        void OnBirthday()
        {
            // The birthday is written only from the picker's callback, so the model changes once
            // the native dialog returns a date.
            SimpleSingleton<UINativeAndroid>.Instance.ShowDatePicker((date) =>
            {
                Debug.Log("Date: " + date);
                SimpleSingleton<EditProfileModel>.Instance.birthday = date;
            });
        }

        void OnVerifyEmail()
        {
            ParentViewController.Show(m_VerifyEmailViewController);
            // The verify screen is shown before the first email is sent; that screen can send it
            // again with its own button.
            SimpleSingleton<EditProfileModel>.Instance.SendVerificationEmail();
        }

        void OnResetPassword()
        {
            ParentViewController.Show(m_EnterCurrentPasswordViewController);
        }

        /// <summary>
        /// Order matters: the waiting screen is presented first, and OnLogout is subscribed before
        /// LogOut is called so that a result raised synchronously is not missed.
        /// </summary>
        void OnSignOut()
        {
            ParentViewController.Show(m_WaitingViewController);
            SimpleSingleton<EditProfileModel>.Instance.onLogout += OnLogout;
            SimpleSingleton<EditProfileModel>.Instance.LogOut();
        }

        /// <summary>
        /// Ids not listed fall to the default case and are ignored.
        /// </summary>
        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case DONE:
                    OnDone();
                    break;
                case EDIT_EMAIL:
                    OnEditEmail();
                    break;
                case EDIT_PHONE_NUMBER:
                    OnEditPhoneNumber();
                    break;
                case SIGNIN_WITH_FACEBOOK:
                    OnSignInWithFacebook();
                    break;
                case BIRTHDAY:
                    OnBirthday();
                    break;
                case VERIFY_EMAIL:
                    OnVerifyEmail();
                    break;
                case RESET_PASSWORD:
                    OnResetPassword();
                    break;
                case SIGN_OUT:
                    OnSignOut();
                    break;
                default:
                    break;
            }
        }
    }
}
