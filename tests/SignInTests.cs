/*
 * Drives guest creation, log-in, sign-up by e-mail, phone and the Facebook sign-in, sign-out and
 * error handling through the sign-in screens and LoginManager. The outcome is checked both in the
 * client's credentials and in the backend's user records. Launch waits until the master player is
 * shown and the credentials carry an ID. Restart resets the engine before launching, so what the
 * app saved carries over. Current, Text and Shows read the screen as a person would. m_Suffix is
 * new for each test instance and keeps the user names, e-mails and Facebook IDs made here from
 * clashing with records left by other tests.
 */
using System;
using System.Linq;
using System.Reflection;
using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Welratra.UI;
using Welratra.UI.Login;
using Welratra.UI.SignUp;
using Xunit;
using LoginError = LoginService.LoginError;

namespace Tests
{
    // Guests, log-in, sign-up and sign-out through the sign-in screens and LoginManager on the backend stand-in.
    public class SignInTests : HostTest
    {
        /// <summary>
        /// Eight hex digits of a new GUID. Each test gets its own value because xUnit builds a new
        /// instance per test.
        /// </summary>
        readonly string m_Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);

        public SignInTests(BackendFixture fixture) : base(fixture)
        {
        }

        // The app starts as a new process would: its plain models fresh, the preloader, then the main scene.
        new static void Launch()
        {
            NewProcess();
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            // The wait needs LoginManager to exist and its credentials to hold an ID, which a
            // guest also has, so callers can read User.id.Value at once.
            Assert.True(Engine.RunUntil(() => Current is UIWelratraMasterPlayerViewController && LoginManager.hasInstance && LoginManager.Instance.currentCredentials?.id != null));
        }

        static void Restart()
        {
            // Reset comes before Launch, so the relaunch finds what the earlier run saved; the
            // guest and token tests depend on that.
            Engine.Reset();
            Launch();
            // The extra second lets the restored credentials and screen settle before tests
            // compare them.
            Engine.RunFor(1f);
        }

        /// <summary>
        /// Null when no UIWindow exists. Otherwise it is the current controller of the navigation
        /// on the window's first child.
        /// </summary>
        static UIViewController Current => UnityEngine.Object.FindObjectOfType<UIWindow>()?.transform.GetChild(0).GetComponent<UINavigationController>().Current;

        static UserCredentials User => LoginManager.Instance.currentCredentials;

        /// <summary>
        /// Takes the last active match in Engine.AllObjects, so a label shown on the newest screen
        /// is read. It gives null when no active object has that name.
        /// </summary>
        static string Text(string name) => Engine.AllObjects.LastOrDefault(go => go != null && go.name == name && go.activeInHierarchy)?.GetComponent<Text>().text;

        // The controller is shown and its screen has started (as a person sees it before touching it).
        static void Shows<T>()
        {
            // The failure message names both the awaited type and the controller actually showing.
            Assert.True(Engine.RunUntil(() => Current is T), "waiting for " + typeof(T).Name + ", showing " + Current?.name);
            Engine.RunFor(0.5f);
        }

        /// <summary>
        /// Waits until the m_Error label reads exactly the given text. On failure the message
        /// reports what it read instead.
        /// </summary>
        static void ShowsError(string text) => Assert.True(Engine.RunUntil(() => Text("m_Error") == text), "shows " + Text("m_Error"));

        static void Type(params string[] nameAndText)
        {
            // Arguments come as name and text pairs, so Type("m_UserID", a, "m_Password", b) fills
            // two fields. An odd count throws at nameAndText[i + 1].
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                Commands.Type(nameAndText[i], nameAndText[i + 1]);
            }
        }

        static void OpenSignUp()
        {
            // A guest's profile button leads to the login screen, and the sign-up screen is
            // reached from there.
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraLoginViewController>();
            Commands.Tap("SIGNUP_INSTEAD");
            Shows<UIWelratraSignupViewController>();
        }

        // A new user name: the form's button leads through the notification screen back to the stream, logged in.
        void CreateUsername(string password)
        {
            Shows<UIWelratraCreateUsernameViewController>();
            Type("m_Username", "new-" + m_Suffix);
            // With null, the password field keeps what was typed before. The e-mail sign-up relies
            // on this: its password was entered before the first user name was refused.
            if (password != null)
            {
                Type("m_Password", password);
            }
            Commands.Tap("m_LoginButton");
            Shows<UIWelratraNotificationViewController>();
            Commands.Tap("CONTINUE");
            Shows<UIWelratraMasterPlayerViewController>();
            // back on the stream, the clip plays on
            Assert.True(Engine.RunUntil(() => Playing != null));
            // Both the logged-in flag and the chosen user name must have reached the credentials.
            Assert.True(User.isLoggedIn);
            Assert.Equal("new-" + m_Suffix, User.username);
        }

        [Fact]
        public void FirstStartMakesAGuestAndARestartBringsItBack()
        {
            Launch();
            // Launch has already waited for an ID, so .Value is present.
            int guest = User.id.Value;
            Assert.True(LoginManager.Instance.isAnonymousUser);
            // The guest record on the backend is tied to this device's unique identifier.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, Backend.Users.Single(u => u.Id == guest).DeviceId);
            int users = Backend.Users.Count;

            Restart();

            Assert.Equal(guest, User.id);
            Assert.True(LoginManager.Instance.isAnonymousUser);
            // An unchanged user count shows the restart reused the saved guest instead of creating
            // another.
            Assert.Equal(users, Backend.Users.Count);
        }

        [Fact]
        public void LogInWithUsernameAndPassword()
        {
            Launch();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraLoginViewController>();

            // A known user name with a wrong password gives the INVALID PASSWORD error, and the
            // login screen stays.
            Type("m_UserID", "ada", "m_Password", "wrong");
            Commands.Tap("m_LoginButton");
            ShowsError("INVALID PASSWORD");
            Shows<UIWelratraLoginViewController>();

            // An unknown user name opens the create-username screen instead of an error, and
            // BACK_USERNAME returns to the login screen.
            Type("m_UserID", "nobody-" + m_Suffix);
            Commands.Tap("m_LoginButton");
            Shows<UIWelratraCreateUsernameViewController>();
            Commands.Tap("BACK_USERNAME");
            Shows<UIWelratraLoginViewController>();

            Type("m_UserID", "ada", "m_Password", "ada-pass-1");
            Commands.Tap("m_LoginButton");
            Shows<UIWelratraMasterPlayerViewController>();
            // With the right password the app returns to the stream as that account, no longer a
            // guest.
            Assert.Equal(200001, User.id);
            Assert.False(LoginManager.Instance.isAnonymousUser);
        }

        [Fact]
        public void SignUpWithEmail()
        {
            Launch();
            OpenSignUp();
            Commands.Tap("SIGNUP");
            Shows<UIWelratraSignupEmailViewController>();

            // An e-mail already held by a backend user is refused with this error.
            Type("m_Email", "ada@mail.example");
            Commands.Tap("m_Continue");
            ShowsError("EMAIL IS ALREADY IN USE");

            // The suffix makes an address no other record holds.
            Type("m_Email", m_Suffix + "@mail.example");
            Commands.Tap("m_Continue");
            Shows<UIWelratraCreateUsernameViewController>();
            // A user name already taken is refused. CreateUsername then types a fresh name while
            // the password typed here stays.
            Type("m_Username", "ben", "m_Password", "pass-" + m_Suffix);
            Commands.Tap("m_LoginButton");
            ShowsError("USERNAME IS NOT AVAILABLE");

            CreateUsername(null);
            Assert.Equal(m_Suffix + "@mail.example", User.email);
            // The backend record stores the password given on the create-username form.
            Assert.Equal("pass-" + m_Suffix, Backend.Users.Single(u => u.Id == User.id).Password);
        }

        [Fact]
        public void SignUpWithPhone()
        {
            // A random six-digit tail after 7700 gives a number new to the backend on most runs.
            string number = "7700" + new Random().Next(100000, 999999);
            Launch();
            OpenSignUp();
            Commands.Tap("SIGNUP");
            Commands.Tap("SIGNUP_PHONE");
            Shows<UIWelratraSignupPhoneViewController>();
            // the list of countries, refused, is asked again after a while, not at once and over again
            Setting("STANDIN_LOG", "1");
            // In this mode the backend refuses the country-list request.
            Backend.Mode = "banned";
            string log = Log(() =>
            {
                Commands.Tap("SIGNUP_COUNTRY_CODE");
                Engine.RunFor(1f);
            });
            // Normal mode again lets the later retry fill the list.
            Backend.Mode = "normal";
            // One line within the second shows the refused request was not repeated at once.
            Assert.Single(log.Split('\n'), line => line.Contains("CommService getSupportedCountries"));
            Assert.True(Engine.RunUntil(() => Engine.AllObjects.Any(go => go != null && go.name == "United Kingdom" && go.activeInHierarchy)));
            Engine.RunFor(0.5f);
            Commands.Tap("United Kingdom");
            Shows<UIWelratraSignupPhoneViewController>();
            // Picking the country sets its dialling code as the field's text.
            Assert.Equal("+44", Text("m_CountryCode"));

            Type("m_PhoneNumber", number);
            Commands.Tap("m_Continue");
            Shows<UIWelratraPhoneSMSCodeViewController>();
            // The backend keeps each sent code under the country code, a space and the number.
            string code = Backend.Codes["+44 " + number];
            // A wrong code is any six digits other than the sent one: 000000, or 111111 when the
            // sent code is 000000.
            Type("m_Code", code == "000000" ? "111111" : "000000");
            Commands.Tap("m_Continue");
            ShowsError("CODE INVALID OR EXPIRED");
            Type("m_Code", code);
            Commands.Tap("m_Continue");

            CreateUsername("pass-" + m_Suffix);
            // The picked country is stored as the lower-case code gb, and the phone number without
            // its country code.
            Assert.Equal("gb", User.country);
            Assert.Equal(number, User.phoneNumber);
        }

        [Fact]
        public void FacebookLogInAndSignUp()
        {
            Launch();
            int guest = User.id.Value;
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraLoginViewController>();
            // With no Facebook login configured, the sign-in changes nothing: the login screen
            // stays and the user is still the guest.
            Commands.Tap("SIGNIN_TO_FACEBOOK");
            Engine.RunFor(1f);
            Shows<UIWelratraLoginViewController>();
            Assert.True(LoginManager.Instance.isAnonymousUser);

            // The setting gives the sign-in an ID and a token separated by a colon. This ID
            // belongs to an account the backend knows, so it logs straight in.
            Setting("STANDIN_FACEBOOK_LOGIN", "fb-200002:token-" + m_Suffix);
            Commands.Tap("SIGNIN_TO_FACEBOOK");
            Shows<UIWelratraMasterPlayerViewController>();
            Assert.True(Engine.RunUntil(() => User.username == "ben"), "logged in as " + User.username);
            // the edit-profile screen, not shown, leaves the device's guest as it was
            Engine.RunFor(1f);
            // The guest record's Name staying null shows that signing in to the known account
            // wrote nothing into the device's guest.
            Assert.Null(Backend.Users.Single(u => u.Id == guest).Name);

            // Logout with a null callback; the wait below watches for the guest to return instead.
            LoginManager.Instance.Logout(null);
            Assert.True(Engine.RunUntil(() => LoginManager.Instance.isAnonymousUser));
            // the sign-up screen takes a known Facebook user back to the stream, signed in
            OpenSignUp();
            Commands.Tap("CONTINUE_WITH_FACEBOOK");
            Shows<UIWelratraMasterPlayerViewController>();
            Assert.True(Engine.RunUntil(() => User.username == "ben"), "logged in as " + User.username);

            LoginManager.Instance.Logout(null);
            Assert.True(Engine.RunUntil(() => LoginManager.Instance.isAnonymousUser));
            // A Facebook ID the backend has never seen sends the sign-up to the create-username
            // form.
            Setting("STANDIN_FACEBOOK_LOGIN", "fb-" + m_Suffix + ":token-" + m_Suffix);
            OpenSignUp();
            Commands.Tap("CONTINUE_WITH_FACEBOOK");
            CreateUsername(null);
            Assert.Equal("fb-" + m_Suffix, User.facebookUserId);
            // The account's e-mail is derived from the Facebook ID, as the expected value shows.
            Assert.Equal("fb-" + m_Suffix + "@facebook.example", User.email);
        }

        [Fact]
        public void SignOutFromTheEditScreenGoesBackToTheGuest()
        {
            Launch();
            int guest = User.id.Value;
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraLoginViewController>();
            Type("m_UserID", "ada", "m_Password", "ada-pass-1");
            Commands.Tap("m_LoginButton");
            Shows<UIWelratraMasterPlayerViewController>();

            Commands.Tap("OPEN_PROFILE");
            Shows<Welratra.UI.Profile.UIWelratraProfileViewController>();
            Commands.Tap("EDIT_PROFILE");
            Shows<Welratra.UI.Profile.UIWelratraEditProfileViewController>();
            Commands.Tap("SIGN_OUT");
            Shows<UIWelratraMasterPlayerViewController>();

            // Signing out returns to the same guest ID the device had before, not a new guest.
            Assert.Equal(guest, User.id);
            Assert.True(LoginManager.Instance.isAnonymousUser);
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraLoginViewController>();
            // the edit screen, shown once, leaves a Facebook sign-in from another screen to that screen
            Setting("STANDIN_FACEBOOK_LOGIN", "fb-" + m_Suffix + ":token-" + m_Suffix);
            Commands.Tap("SIGNIN_TO_FACEBOOK");
            // An unknown Facebook ID from the login screen leads to the create-username form, and
            // the guest record is still left unnamed.
            Shows<UIWelratraCreateUsernameViewController>();
            Assert.Null(Backend.Users.Single(u => u.Id == guest).Name);
        }

        [Theory]
        [InlineData("testuser", "wrong", 5, LoginError.Type.tooManyPasswordAttempts, "Too many password attempts.")]
        [InlineData("suspended", "suspended-pass", 1, LoginError.Type.banned, "This account has been suspended.")]
        public void ALoginErrorIsTranslated(string user, string password, int attempts, LoginError.Type type, string text)
        {
            Launch();
            Error error = null;
            // Each attempt waits for its own callback. error is cleared first so the wait cannot
            // end on the previous attempt's error. For example, with five wrong passwords the
            // fifth error is the one checked, and it is tooManyPasswordAttempts.
            for (int i = 0; i < attempts; i++)
            {
                error = null;
                LoginManager.Instance.Login(user, password, e => error = e);
                Assert.True(Engine.RunUntil(() => error != null));
            }
            Assert.Equal(type, ((LoginError)error).type);
            // The localized string's key begins with the expected English text.
            Assert.StartsWith(text, error.localizedString.key);
            // A failed login leaves the user as the guest.
            Assert.True(LoginManager.Instance.isAnonymousUser);
        }

        [Fact]
        public void CredentialsAreKeptAcrossARestartWhileTheBackendKnowsTheToken()
        {
            Launch();
            int guest = User.id.Value;
            // The callback is null, so the wait below watches isLoggedIn instead.
            LoginManager.Instance.Login("sampleuser", "sample-pass", null);
            Assert.True(Engine.RunUntil(() => User.isLoggedIn));
            string token = LoginManager.Instance.UserToken;

            Restart();
            // After the restart the same account is logged in with the same token, without typing
            // the password again.
            Assert.Equal(200000, User.id);
            Assert.True(User.isLoggedIn);
            Assert.Equal(token, LoginManager.Instance.UserToken);

            // Changing the backend's token for the account makes the saved token unknown, so the
            // next restart falls back to the device's guest.
            Backend.Users.Single(u => u.Id == 200000).Token = "t-forgotten-" + m_Suffix;
            Restart();
            Assert.Equal(guest, User.id);
            Assert.True(LoginManager.Instance.isAnonymousUser);
        }
    }
}
