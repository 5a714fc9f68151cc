/*
 * Logs in to the backend, either as sampleuser or as a fresh account with a random name, and
 * drives the profile screens through taps, drags, remote keys and typed text. Each test then
 * asserts both on what the UI shows and on what the backend recorded: follows, blocks, uploads,
 * codes and account fields. Helpers wrap the common steps. LogIn waits for credentials and a
 * successful login callback, Shows<T> waits until the top navigation controller is a T, Shown<T>
 * counts components under the profile view, and Click sends a pointer click and then lets two
 * seconds pass. Fields the views keep private are read through Host.Wiring.Get or through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Welratra.UI;
using Welratra.UI.Profile;
using Xunit;
using Account = Backend.Account;
using Object = UnityEngine.Object;

namespace Tests
{
    // Profiles and the social graph on the backend stand-in, logged in.
    public class ProfileTests : HostTest
    {
        public ProfileTests(BackendFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Takes the navigation controller on the first child of the first UIWindow and returns its
        /// current controller. The result is null while no window exists, so Shows&lt;T&gt; keeps
        /// waiting instead of throwing before the UI is built.
        /// </summary>
        static UIViewController Current => Object.FindObjectOfType<UIWindow>()?.transform.GetChild(0).GetComponent<UINavigationController>().Current;

        // sampleuser, or a new account of its own for a test that changes it
        static void LogIn(bool newAccount = false)
        {
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            // Waits until the login manager exists and holds credentials with an id, so that Login
            // or CreateUser below is called only once the manager has started.
            Assert.True(Engine.RunUntil(() => LoginManager.hasInstance && LoginManager.Instance.currentCredentials?.id != null, 15f));
            bool done = false;
            // The first 8 hex characters of a new GUID, giving a name such as u3f9a1c2b. This
            // keeps each new account's username and e-mail apart from those of other tests and
            // earlier runs.
            string name = "u" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            if (newAccount)
            {
                // The new account's password is pass-1, which the password test later types as the
                // current password.
                LoginManager.Instance.CreateUser(new Dictionary<string, object> { { "username", name }, { "password", "pass-1" }, { "email", name + "@mail.example" } }, "", e => done = e == null);
            }
            else
            {
                LoginManager.Instance.Login("sampleuser", "sample-pass", e => done = e == null);
            }
            // done turns true only when the callback gets a null error, so a failed login or
            // sign-up fails here after 15 seconds. The extra second lets the app run on before the
            // test continues.
            Assert.True(Engine.RunUntil(() => done, 15f));
            Engine.RunFor(1f);
        }

        /// <summary>
        /// Waits until the current controller is a T and names the controller actually shown in the
        /// failure message. It then runs one more second so the views filled after the controller
        /// appears are in place before they are read.
        /// </summary>
        static void Shows<T>()
        {
            Assert.True(Engine.RunUntil(() => Current is T), "showing " + Current?.name);
            Engine.RunFor(1f);
        }

        /// <summary>
        /// GetComponentsInChildren is called without includeInactive, so only active T components
        /// under the first profile view found are counted.
        /// </summary>
        static int Shown<T>() where T : Component => Object.FindObjectOfType<UIWelratraProfileView>().GetComponentsInChildren<T>().Length;

        static void Click(Component target)
        {
            // Sends the click directly to the target's pointer click handler through the current
            // event system, with no raycast, and then gives the app two seconds to act on what the
            // click starts.
            UnityEngine.EventSystems.ExecuteEvents.Execute(target.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Engine.RunFor(2f);
        }

        [Fact]
        public void OwnProfileShowsEachTab()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            // The first tab shown on opening holds sampleuser's two videos, and Tab1 below holds
            // three.
            Assert.Equal(2, Shown<UIWelratraVideoButtonView>());
            Commands.Tap("Tab1");
            Engine.RunFor(2f);
            Assert.Equal(3, Shown<UIWelratraVideoButtonView>());
            // the clips last 11, 20 and 10 seconds (their lengths are kept in milliseconds)
            Assert.Equal(new[] { "00:10", "00:11", "00:20" }, Object.FindObjectOfType<UIWelratraProfileView>().GetComponentsInChildren<UIWelratraVideoButtonView>().Select(v => v.durationText.text).OrderBy(t => t));
            Commands.Tap("Tab2");
            Engine.RunFor(2f);
            Assert.Equal(1, Shown<UIWelratraUserButtonView>());
            // the activities come a page at a time: a scroll to the end, past the view's pause between loads, brings the
            // next page, a partial one too (each clip shows once)
            UIWelratraUserActivitiesView activities = (UIWelratraUserActivitiesView)Host.Wiring.Get(Object.FindObjectOfType<UIWelratraProfileView>(), "m_UserAcitivitiesView");
            // numberOfItemsToLoad is set before Tab3 is tapped, so the first load already uses
            // pages of five and the list is short enough for a scroll to reach a second page.
            Host.Wiring.Set(activities, "numberOfItemsToLoad", 5);
            Commands.Tap("Tab3");
            // Six seconds let the first page load and the view's pause pass before the list is
            // scrolled to its bottom, where a verticalNormalizedPosition of 0 sits.
            Engine.RunFor(6f);
            ((ScrollRect)Host.Wiring.Get(activities, "m_UserActivityScrollRect")).verticalNormalizedPosition = 0f;
            // The expected count is the number of distinct clip urls among the first ten loaded
            // activities, that is two pages of five. For example, if two of the ten name the same
            // clip, nine buttons are expected.
            int twoPages = ((List<UserActivity>)typeof(UIWelratraUserActivitiesView).GetField("loadedUserActivities", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(activities))
                .Take(10).Select(a => a.action.url).Distinct().Count();
            // The failure message gives the shown count against the expected one.
            Assert.True(Engine.RunUntil(() => Shown<UIWelratraUserActivityButtonView>() == twoPages), Shown<UIWelratraUserActivityButtonView>() + " of " + twoPages);

            // from the followed users' tab on to a user's profile
            Commands.Tap("Tab2");
            Engine.RunFor(2f);
            // Log returns the text logged while the action runs, and the test fails if an
            // exception was logged while the followed user's profile opened.
            Assert.DoesNotContain("[Exception]", Log(() =>
            {
                Commands.Tap("m_UserButton");
                Shows<UIWelratraUserProfileViewController>();
            }));
        }
    
        [Fact]
        public void FindFriendsFollowsAndUnfollows()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("ADD_FRIENDS");
            Shows<UIWelratraAddFriendsViewController>();
            // Click has already let two seconds pass, so the follow must be recorded in
            // Backend.Follows by now.
            Click(Ben().followToggle);
            Assert.Contains((200000, 200002), Backend.Follows);
            // the toggles show who is followed (on: not followed), in the list and on his profile, as it changes
            Commands.Tap("BACK");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("ADD_FRIENDS");
            Shows<UIWelratraAddFriendsViewController>();
            // Ben() is looked up again after the screen was left and reopened, so this reads the
            // followed state of the rebuilt list instead of the toggle that was clicked.
            Assert.False(Ben().followToggle.isOn);
            Click(Ben().recommendedUserButton);
            Shows<UIWelratraUserProfileViewController>();
            // This same toggle is asserted on again after ben's profile is reopened below, so the
            // test expects the profile view object to persist across the round trip.
            Toggle follow = (Toggle)Host.Wiring.Get(Object.FindObjectOfType<UIWelratraUserProfileView>(), "m_FollowToggle");
            Assert.False(follow.isOn);
            // Clicking the off toggle, which marks ben as followed, unfollows him on the backend.
            Click(follow);
            Assert.DoesNotContain((200000, 200002), Backend.Follows);
            Commands.Tap("BACK");
            Shows<UIWelratraAddFriendsViewController>();
            Click(Ben().recommendedUserButton);
            Shows<UIWelratraUserProfileViewController>();
            // After the unfollow the reopened profile shows the toggle on, the not-followed state.
            Assert.True(follow.isOn);
            Click(follow);
            // A second click on the toggle restores the follow, so the followed tab below lists
            // ben.
            Assert.Contains((200000, 200002), Backend.Follows);
            Commands.Tap("BACK");
            Shows<UIWelratraAddFriendsViewController>();
            Commands.Tap("BACK");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("Tab2");
            Engine.RunFor(2f);
            // Two followed users now show under Tab2, and ben is among them under his display
            // name.
            Assert.Equal(2, Shown<UIWelratraUserButtonView>());
            // Single throws when no button or several buttons carry that display name, which fails
            // the test.
            Click(Object.FindObjectsOfType<UIWelratraUserButtonView>().Single(b => b.usernameText.text == "Ben Ortiz").followToggle);
            Assert.DoesNotContain((200000, 200002), Backend.Follows);
        }
    
        /// <summary>
        /// Finds ben's row in the add-friends list by the username shown. It throws if the row is
        /// missing or appears twice.
        /// </summary>
        static UIWelratraRecommendedUserButtonView Ben() => Object.FindObjectsOfType<UIWelratraRecommendedUserButtonView>().Single(b => b.usernameText.text == "ben");

        [Fact]
        public void AnotherUsersProfileBlocksUnblocksAndShares()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("ADD_FRIENDS");
            Shows<UIWelratraAddFriendsViewController>();
            Click(Object.FindObjectsOfType<UIWelratraRecommendedUserButtonView>().Single(b => b.usernameText.text == "ben").recommendedUserButton);
            Shows<UIWelratraUserProfileViewController>();
            UIWelratraUserProfileView view = Object.FindObjectOfType<UIWelratraUserProfileView>();
            // The profile header shows the username, ben, while the share text below carries the
            // display name.
            Assert.Equal("ben", ((Text)Host.Wiring.Get(view, "m_Username")).text);
            // The options panel's second button toggles the block. The first press blocks and the
            // second unblocks, each checked against Backend.Blocks.
            Option(view, "m_SecondButton");
            Assert.Contains((200000, 200002), Backend.Blocks);
            Option(view, "m_SecondButton");
            Assert.DoesNotContain((200000, 200002), Backend.Blocks);
            Option(view, "m_FirstButton");
            // The first option shares the profile. The wait passes once NativeShare.LastShare
            // mentions the display name, and otherwise the last share text is printed.
            Assert.True(Engine.RunUntil(() => NativeShare.LastShare?.Contains("Ben Ortiz") == true), NativeShare.LastShare);

            // a user he follows opens in the same screen, which goes back to him
            Commands.Tap("Tab1");
            // Waits until ben's followed list shows Ada before clicking her, since the list may
            // still be loading.
            Assert.True(Engine.RunUntil(() => view.GetComponentsInChildren<UIWelratraUserButtonView>().Any(b => b.usernameText.text == "Ada Lane")));
            Click(view.GetComponentsInChildren<UIWelratraUserButtonView>().Single(b => b.usernameText.text == "Ada Lane").userButton);
            Assert.Equal("ada", ((Text)Host.Wiring.Get(view, "m_Username")).text);
            // The back button's text names the profile that was left, with a leading "< ", because
            // Ada opened inside the same view.
            Assert.Equal("< ben", ((Text)Host.Wiring.Get(view, "m_BackButtonText")).text);
            Commands.Tap("BACK");
            Engine.RunFor(2f);
            // Back turns the same view back to ben instead of leaving the screen.
            Assert.Equal("ben", ((Text)Host.Wiring.Get(view, "m_Username")).text);
        }

        /// <summary>
        /// Looks up the backend account for the logged-in id on each read, and Single throws if
        /// none or several match. Tests assign its fields directly to change the account on the
        /// backend side.
        /// </summary>
        Account Me => Backend.Users.Single(u => u.Id == LoginManager.Instance.currentCredentials.id);
        /// <summary>
        /// Returns the Text of the last active object with that name in Engine.AllObjects. It
        /// returns null when no such object exists or when that object has no Text component.
        /// </summary>
        static string Text(string name) => Engine.AllObjects.LastOrDefault(go => go != null && go.name == name && go.activeInHierarchy)?.GetComponent<Text>()?.text;

        [Fact]
        public void ActivityAndLikedVideosPlayInTheUserChannel()
        {
            LogIn();
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("Tab3");
            Engine.RunFor(2f);
            // Reads the activities view's private list through reflection and takes its first
            // entry. First throws when the tab loaded no activity.
            UIWelratraUserActivitiesView.Activity activity = ((List<UIWelratraUserActivitiesView.Activity>)typeof(UIWelratraUserActivitiesView).GetField("activities", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Host.Wiring.Get(Object.FindObjectOfType<UIWelratraProfileView>(), "m_UserAcitivitiesView"))).First();
            Click(activity.userActivityButtonView.videoButton);
            Shows<UIWelratraMasterPlayerViewController>();
            // Playing means the current item's player is playing a clip whose title equals the
            // activity action's title.
            Assert.True(Engine.RunUntil(() => Item != null && Item.Player.IsPlaying && Item.Clip.title == activity.userActivity.action.title), Item?.Clip.title);

            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("Tab0");
            Engine.RunFor(2f);
            // Takes the last liked video. Last throws if the liked tab loaded none.
            UIWelratraVideoGridView.Video video = Liked().Last();
            Click(video.videoButtonView.videoButton);
            Shows<UIWelratraMasterPlayerViewController>();
            Assert.True(Engine.RunUntil(() => Item != null && Item.Player.IsPlaying && Item.Clip.id == video.clip.id));
            // A clip started from the profile plays on sampleuser's channel, whose branch id is
            // the username after an @.
            Assert.Equal("@sampleuser", SessionManager.Instance.CurrentSession.Stream.CurrentTunable?.branchId);
        }

        [Fact]
        public void EditedNameBioGenderAndBirthdayReachTheAccountAndTheHeader()
        {
            // Fixes the date that the picker returns, set before login, so that the BIRTHDAY tap
            // later yields 18 December 1990.
            Setting("STANDIN_PICKED_DATE", "1990-12-18");
            LogIn(newAccount: true);
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            UIWelratraProfileView profile = Object.FindObjectOfType<UIWelratraProfileView>();
            Assert.Equal(LoginManager.Instance.currentCredentials.username, ((Text)Host.Wiring.Get(profile, "m_Username")).text);
            Commands.Tap("EDIT_PROFILE");
            Shows<UIWelratraEditProfileViewController>();
            // the e-mail, verified meanwhile, shows as verified with the next change of the account
            GameObject verify = (GameObject)Host.Wiring.Get(Object.FindObjectOfType<UIWelratraEditProfileView>(), "m_VerifyEmail");
            // The verify-e-mail prompt shows for the new account's unverified address.
            Assert.True(verify.activeSelf);
            // The flag is changed on the backend account only. The edits below send the next
            // account change, and the assert after them checks that the prompt has hidden.
            Me.EmailValidated = true;
            Commands.Type("m_UsersName", "Sam New");
            Commands.Type("m_Description", "A new bio.");
            Commands.Tap("m_Gender");
            Engine.RunFor(0.5f);
            // Picks the dropdown's custom entry, which the tuple below expects as GenderId 2, with
            // the typed text as GenderMore.
            Commands.Tap("Item 2: custom");
            Commands.Type("m_CustomGenderValue", "agender");
            Commands.Tap("m_CustomGenderOkButton");
            Commands.Tap("BIRTHDAY");
            Account me = Me;
            // All seven fields are compared as one tuple, so the wait ends only once every edit
            // has reached the account. For example, a saved name without the birthday keeps it
            // waiting.
            Assert.True(Engine.RunUntil(() => (me.Name, me.Description, me.GenderId, me.GenderMore, me.BirthYear, me.BirthMonth, me.BirthDay) == ("Sam New", "A new bio.", 2, "agender", 1990, 12, 18)));
            // The expected label is built with the current culture's short date format, the same
            // way the screen formats it.
            Assert.Equal(new DateTime(1990, 12, 18).ToShortDateString(), Text("m_Birthday"));
            Assert.False(verify.activeSelf);
            Commands.Tap("DONE");
            Shows<UIWelratraProfileViewController>();
            // After DONE, the profile header shows the new name and bio in its TMP_Text fields.
            Assert.Equal("Sam New", ((TMP_Text)Host.Wiring.Get(profile, "m_UsersName")).text);
            Assert.Equal("A new bio.", ((TMP_Text)Host.Wiring.Get(profile, "m_Description")).text);
        }

        [Fact]
        public void AGalleryPhotoIsUploadedAndBecomesTheAvatar()
        {
            string photo = System.IO.Path.Combine(Application.persistentDataPath, "gallery.png");
            // A 64 by 48 texture is encoded to PNG and written to the path handed to the gallery
            // setting, so the gallery pick returns this file.
            Texture2D picked = new Texture2D(64, 48);
            System.IO.File.WriteAllBytes(photo, picked.EncodeToPNG());
            Setting("STANDIN_GALLERY_IMAGE", photo);
            LogIn(newAccount: true);
            // The upload count is taken after login, so only the avatar upload adds to it.
            int uploads = Backend.Uploads.Count;
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("EDIT_PROFILE");
            Shows<UIWelratraEditProfileViewController>();
            Commands.Tap("m_ProfilePictureButton");
            Engine.RunFor(0.5f);
            Commands.Tap("m_FirstButton");
            // An avatar URL containing /uploads/ marks the upload as finished. The count must then
            // have grown by exactly one, and the backend's avatar must equal the client's.
            Assert.True(Engine.RunUntil(() => LoginManager.Instance.currentCredentials.avatar?.Contains("/uploads/") == true));
            Assert.Equal(uploads + 1, Backend.Uploads.Count);
            Assert.Equal(Me.Avatar, LoginManager.Instance.currentCredentials.avatar);
        }

        [Fact]
        public void EmailPhoneAndPasswordChangesShowTheirErrorsAndTakeEffect()
        {
            LogIn(newAccount: true);
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("EDIT_PROFILE");
            Shows<UIWelratraEditProfileViewController>();

            Commands.Tap("EDIT_EMAIL");
            Shows<UIWelratraEditEmailViewController>();
            Commands.Type("m_Email", "ada@mail.example");
            Commands.Tap("m_Continue");
            Assert.True(Engine.RunUntil(() => Text("m_Error") == "EMAIL IS ALREADY IN USE"), Text("m_Error"));
            // Built from the random username, so the new address is free.
            string email = "new." + LoginManager.Instance.currentCredentials.username + "@mail.example";
            Commands.Type("m_Email", email);
            Commands.Tap("m_Continue");
            Shows<UIWelratraVerifyEmailViewController>();
            // A code stored under the new address shows that the verification was requested.
            Assert.True(Engine.RunUntil(() => Backend.Codes.ContainsKey(email)));
            Commands.Tap("FINISH");
            Shows<UIWelratraEditProfileViewController>();

            Commands.Tap("RESET_PASSWORD");
            Shows<UIWelratraEnterCurrentPasswordViewController>();
            Commands.Type("m_CurrentPassword", "wrong");
            Commands.Tap("m_Next");
            // A wrong current password keeps the screen open with its error, and BACK leaves
            // without changing anything.
            Assert.True(Engine.RunUntil(() => Text("m_Error") == "WRONG PASSWORD"), Text("m_Error"));
            Commands.Tap("BACK");
            Shows<UIWelratraEditProfileViewController>();

            Commands.Tap("EDIT_PHONE_NUMBER");
            Shows<UIWelratraEditPhoneNumberViewController>();
            Commands.Tap("SIGNUP_COUNTRY_CODE");
            Engine.RunFor(1f);
            Commands.Tap("United Kingdom");
            Engine.RunFor(1f);
            // Four fixed digits plus a random suffix, for example 7700123456. Next excludes its
            // upper bound, so the suffix runs from 100000 to 999998.
            string number = "7700" + new System.Random().Next(100000, 999999);
            Commands.Type("m_PhoneNumber", number);
            Commands.Tap("m_Continue");
            Shows<UIWelratraEditPhoneConfirmationViewController>();
            // Types whichever of 000000 and 111111 differs from the stored code, so the entry is
            // sure to be wrong. Codes are keyed by the country prefix, a space and the number.
            Commands.Type("m_Code", Backend.Codes["+44 " + number] == "000000" ? "111111" : "000000");
            Commands.Tap("m_Continue");
            Assert.True(Engine.RunUntil(() => Text("m_Error") == "CODE INVALID OR EXPIRED"), Text("m_Error"));
            // The rejected code leaves the account without a phone number.
            Assert.Null(Me.PhoneNumber);
            // back to the number, a new code, and a second change opens the code screen empty
            Commands.Tap("BACK_PHONE");
            Shows<UIWelratraEditPhoneNumberViewController>();
            // Continuing again requests a new code, which is read from Backend.Codes on the next
            // line.
            Commands.Tap("m_Continue");
            Shows<UIWelratraEditPhoneConfirmationViewController>();
            Commands.Type("m_Code", Backend.Codes["+44 " + number]);
            Commands.Tap("m_Continue");
            Shows<UIWelratraEditProfileViewController>();
            Assert.Equal(number, Me.PhoneNumber);
            Commands.Tap("EDIT_PHONE_NUMBER");
            Shows<UIWelratraEditPhoneNumberViewController>();
            Commands.Type("m_PhoneNumber", "7700" + new System.Random().Next(100000, 999999));
            Commands.Tap("m_Continue");
            Shows<UIWelratraEditPhoneConfirmationViewController>();
            // The code screen opens empty for the second change instead of keeping the code typed
            // in the first.
            Assert.Equal("", Commands.Find("m_Code").GetComponent<InputField>().text);
            Commands.Tap("BACK_PHONE");
            Shows<UIWelratraEditPhoneNumberViewController>();
            Commands.Tap("BACK_PHONE");
            Shows<UIWelratraEditProfileViewController>();

            // the new password replaces the old one, and signing out after the change goes back to the stream
            Commands.Tap("RESET_PASSWORD");
            Shows<UIWelratraEnterCurrentPasswordViewController>();
            Commands.Type("m_CurrentPassword", "pass-1");
            Commands.Tap("m_Next");
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIWelratraEnterNewPasswordView>() != null));
            Engine.RunFor(1f);
            Commands.Type("m_NewPassword", "pass-2");
            Commands.Type("m_NewPasswordAgain", "pass-2");
            // the first field changed after both matched: checked again, no reset with a password not confirmed
            Commands.Type("m_NewPassword", "pass-3");
            Commands.Tap("m_ResetPassword");
            Engine.RunFor(1f);
            // The mismatch is reported on the reset tap, and the password stays pass-1.
            Assert.Equal("BOTH PASSWORD FIELD SHOULD BE SAME", Text("m_Error"));
            Assert.Equal("pass-1", Me.Password);
            Commands.Type("m_NewPassword", "pass-2");
            // a token the backend no longer knows is told as an expired session
            Account me = Me;
            // The real token is kept and put back after the expired-session check, so the next
            // reset goes through.
            string token = me.Token;
            me.Token = "t-forgotten";
            Commands.Tap("m_ResetPassword");
            Assert.True(Engine.RunUntil(() => Text("m_Error") == "SESSION EXPIRED, PLEASE LOG IN AGAIN"), Text("m_Error"));
            me.Token = token;
            Commands.Tap("m_ResetPassword");
            Shows<UIWelratraEditProfileViewController>();
            // The username is read before signing out, because Me needs the credentials of the
            // logged-in user.
            string username = Me.Username;
            Commands.Tap("SIGN_OUT");
            Shows<UIWelratraMasterPlayerViewController>();
            Assert.True(Engine.RunUntil(() => LoginManager.Instance.isAnonymousUser));
            Commands.Tap("OPEN_PROFILE");
            Shows<Welratra.UI.Login.UIWelratraLoginViewController>();
            Commands.Type("m_UserID", username);
            Commands.Type("m_Password", "pass-1");
            Commands.Tap("m_LoginButton");
            // The old password is refused, which shows that the reset changed the stored password.
            Assert.True(Engine.RunUntil(() => Text("m_Error") == "INVALID PASSWORD"), Text("m_Error"));
            Commands.Type("m_Password", "pass-2");
            Commands.Tap("m_LoginButton");
            Shows<UIWelratraMasterPlayerViewController>();
            // The login counts only when the username matches and the user is no longer anonymous.
            Assert.True(Engine.RunUntil(() => LoginManager.Instance.currentCredentials.username == username && !LoginManager.Instance.isAnonymousUser));
        }

        [Fact]
        public void ConnectingFacebookKeepsTheFacebookIds()
        {
            // The Facebook login yields id fb-77 and token fb-token-77. The id must reach the
            // account and appear in the account's name.
            Setting("STANDIN_FACEBOOK_LOGIN", "fb-77:fb-token-77");
            LogIn(newAccount: true);
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap("EDIT_PROFILE");
            Shows<UIWelratraEditProfileViewController>();
            Commands.Tap("SIGNIN_WITH_FACEBOOK");
            Assert.True(Engine.RunUntil(() => Me.FacebookUserId != null));
            Assert.Equal("fb-77", Me.FacebookUserId);
            // the name goes in two updates at once (the name's own and the connect's), so only the name is sure to show
            Assert.True(Engine.RunUntil(() => Engine.AllObjects.LastOrDefault(go => go != null && go.name == "m_UsersName" && go.activeInHierarchy)?.GetComponent<TMP_InputField>()?.text == "Facebook User fb-77"));
        }

        /// <summary>
        /// The object that the event system has selected, which the remote's keys move.
        /// </summary>
        static GameObject Selected => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        /// <summary>
        /// Presses the key and lets 0.3 seconds pass, so the selection has moved before the next
        /// key is pressed.
        /// </summary>
        static void Remote(KeyCode key)
        {
            Engine.PressKey(key);
            Engine.RunFor(0.3f);
        }

        [Fact]
        public void OnATvTheRemoteReachesTheTvProfileItsTabsAndEscapeGoesBack()
        {
            // The device setting is made before Engine.Reset, so the restarted app starts as a TV.
            Setting("STANDIN_DEVICE", "androidtv");
            Engine.Reset();
            LogIn();
            // up from the stream's controls to the action buttons, along them to the profile's, and the centre
            for (int i = 0; i < 3 && Selected?.GetComponent<UIAction>() == null; i++)
            {
                Remote(KeyCode.UpArrow);
            }
            for (int i = 0; i < 6 && Selected?.name != "OPEN_PROFILE"; i++)
            {
                Remote(KeyCode.RightArrow);
            }
            Remote(KeyCode.JoystickButton0);
            Shows<UIWelratraAndroidTVProfileViewController>();
            // Only the TV profile controller exists, and no phone profile controller is built
            // alongside it.
            Assert.Null(Object.FindObjectOfType<UIWelratraProfileViewController>());
            // The TV profile shows sampleuser's two videos, the same count the phone profile's
            // first tab shows.
            Assert.Equal(2, Object.FindObjectOfType<UIWelratraAndroidTVProfileView>().GetComponentsInChildren<UIWelratraVideoButtonView>().Length);

            // Right then Return on the TV profile opens the channel's video list.
            Remote(KeyCode.RightArrow);
            Remote(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIWelratraUserChannelVideosListView>() != null));
            // only the shown screen takes the key: no hidden stream view or other screen's controller
            Assert.DoesNotContain("[Exception]", Log(() =>
            {
                Engine.PressKey(KeyCode.Escape);
                Shows<UIWelratraMasterPlayerViewController>();
            }));
        }

        [Fact]
        public void TheLikedTabFollowsALikeAndAnUnlikeInTheStream()
        {
            LogIn(newAccount: true);
            Assert.True(Engine.RunUntil(() => Item != null && Item.Player.IsPlaying));
            string clip = Item.Clip.id;
            Toggle boost = Item.GetComponentInChildren<UIBoostToggle>(true).GetComponent<Toggle>();
            // Setting isOn fires the toggle's onValueChanged just as a tap does, which sends the
            // like.
            boost.isOn = true;
            Assert.True(Engine.RunUntil(() => Me.Likes.Contains(clip)));
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            // Waits until the liked tab has fetched a list that holds the new like.
            Assert.True(Engine.RunUntil(() => Liked().Any(v => v.clip.id == clip)));

            Commands.Tap("STREAM_VIEW");
            Shows<UIWelratraMasterPlayerViewController>();
            // Going back to the stream keeps the same clip current, so the same boost toggle can
            // be turned off.
            Assert.Equal(clip, Item.Clip.id);
            boost.isOn = false;
            Assert.True(Engine.RunUntil(() => !Me.Likes.Contains(clip)));
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            // the profile reopens on the tab it showed, as it was; the tab fetches again when chosen
            Commands.Tap("Tab1");
            Engine.RunFor(1f);
            Commands.Tap("Tab0");
            // The wait passes only when none of the liked videos is the unliked clip.
            Assert.True(Engine.RunUntil(() => Liked().All(v => v.clip.id != clip)));
        }

        // the liked tab's videos
        static UIWelratraVideoGridView.Video[] Liked() => ((List<UIWelratraVideoGridView.Video>)typeof(UIWelratraVideoGridView).GetField("videos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Host.Wiring.Get(Object.FindObjectOfType<UIWelratraProfileView>(), "m_LikedVideosView"))).ToArray();

        // userDetail's answers as the client shows them: an account's empty lists show their empty panels, and an
        // unknown user brings no detail.
        [Theory]
        [InlineData("Tab0", "m_LikedVideosView", "m_NoVideoPanel")]
        [InlineData("Tab1", "m_ChannelVideosView", "m_NoVideoPanel")]
        [InlineData("Tab2", "m_FollowedUsersView", "m_NoUserPanel")]
        public void EmptyListsShowTheirEmptyPanel(string tab, string list, string panel)
        {
            // a device of its own: the account takes over what the device's guest liked and followed
            Setting("STANDIN_DEVICE_ID", Guid.NewGuid().ToString());
            // A new account each time, so its liked, channel and followed lists start empty.
            LogIn(newAccount: true);
            Commands.Tap("OPEN_PROFILE");
            Shows<UIWelratraProfileViewController>();
            Commands.Tap(tab);
            Component view = (Component)Host.Wiring.Get(Object.FindObjectOfType<UIWelratraProfileView>(), list);
            // The panel counts as shown only when its CanvasGroup alpha is exactly 1, so a fade
            // that is still running keeps the wait going.
            Assert.True(Engine.RunUntil(() => ((CanvasGroup)Host.Wiring.Get(view, panel)).alpha == 1));
        }

        [Fact]
        public void AnUnknownUserHasNoDetails()
        {
            LogIn();
            ContextService.UserDetail unknown = null;
            // The callback is expected to get null for an id that has no account. The two seconds
            // let the request finish before the assert.
            UserManager.Instance.FetchTargetUserDetails(999999, 0, d => unknown = d);
            Engine.RunFor(2f);
            Assert.Null(unknown);
        }

        /// <summary>
        /// Opens the options menu, then clicks the named button inside the options panel. Each
        /// click lets two seconds pass.
        /// </summary>
        static void Option(UIWelratraUserProfileView view, string button)
        {
            Click((Button)Host.Wiring.Get(view, "m_UserOptionsButton"));
            Click((Button)Host.Wiring.Get((Component)Host.Wiring.Get(view, "m_UserOptionsPanel"), button));
        }
    }
}
