/*
 * Drives the settings screen through the engine's run loop and checks what each control leaves
 * behind in the backend's session records, in PlayerPrefs and in the saved Session.json. Each test
 * starts with OpenSettings. That call builds the scenes, waits for a shown stream item and a
 * current tunable, taps the settings button, and waits until the settings controller is current
 * with its root view active. xUnit makes a new instance for each test, so the constructor deletes
 * the saved session before every test. Current and Session are evaluated on each access, so they
 * follow navigation and session changes made during a test.
 */
using System.IO;
using System.Linq;
using Backend;
using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using Welratra.UI;
using Welratra.UI.Settings;
using Xunit;

namespace Tests
{
    // The settings screen: mature content, the server switch, the test channel, reporting a concern and quitting.
    public class SettingsTests : HostTest
    {
        public SettingsTests(BackendFixture fixture) : base(fixture)
        {
            // File.Delete does nothing when the file is absent, so a first run with no saved
            // session passes through here too.
            File.Delete(Path.Combine(Application.persistentDataPath, "Session.json"));
        }

        /// <summary>
        /// Gives the current controller of the navigation that holds the settings controller. For
        /// example, after OPEN_REPORT_CONCERN this is the report form. It is null when the settings
        /// controller's parent is not a UINavigationController.
        /// </summary>
        static UIViewController Current => Object.FindObjectOfType<UIWelratraSettingViewController>().ParentViewController is UINavigationController settings ? settings.Current : null;
        /// <summary>
        /// Single throws unless exactly one backend session has the client's current session ID, so
        /// a missing or duplicated record fails the test at this point.
        /// </summary>
        StreamSession Session => Backend.Sessions.Single(s => s.Id == SessionManager.Instance.CurrentSession.SessionID);

        // The app starts, shows the stream and opens its settings.
        static void OpenSettings()
        {
            // The real scene builder is set before the preloader is built, so the preloader's
            // scene request loads the main scene.
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            // Waits, with a 15f limit, until an item is shown and the session's stream has a
            // current tunable; "no stream" names the failure.
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIStreamView>()?.CurrentItem != null && SessionManager.Instance.CurrentSession.Stream.CurrentTunable != null, 15f), "no stream");
            Commands.Tap("OPEN_SETTINGS");
            // Requiring the root view to be active in the hierarchy, not only current, keeps the
            // first tap from reaching a screen that is still coming in.
            Assert.True(Engine.RunUntil(() => Current is UIWelratraSettingViewController && Current.RootView.gameObject.activeInHierarchy));
        }

        [Fact]
        public void TurningMatureContentOffReachesTheSession()
        {
            OpenSettings();
            // The session starts with explicit content allowed, so one tap of the toggle turns it
            // off.
            Assert.True(Session.AllowExplicit);
            Commands.Tap("ALLOW_MATURE_CONTENT");
            Assert.True(Engine.RunUntil(() => !Session.AllowExplicit));
            // The choice is also stored as 0 under this PlayerPrefs key, which is what the restart
            // below reads back.
            Assert.Equal(0, PlayerPrefs.GetInt("SETTINGS_ALLOW_EXPLICIT_CONTENT"));

            // it stands after a restart
            Engine.Reset();
            OpenSettings();
            // One second of running lets the form fill its fields before the mature-content field
            // is read.
            Engine.RunFor(1f);
            Assert.False((bool)((UIWelratraSettingsView)Current.RootView).Get(UIWelratraSettingsView.KEY_FORM_FIELD_ALLOW_MATURE_CONTENT).Value);
            Assert.False(Session.AllowExplicit);
        }

        [Fact]
        public void TheTestChannelPlaysTheSampleUsersClips()
        {
            OpenSettings();
            // Tuning the test channel should both play clip 1003 of the @sampleuser branch and
            // close the settings, so its controller no longer exists.
            Commands.Tap("DEV_OPEN_TEST_CHANNEL");
            UIStreamView stream = Object.FindObjectOfType<UIStreamView>();
            Assert.True(Engine.RunUntil(() => SessionManager.Instance.CurrentSession.Stream.CurrentTunable?.branchId == "@sampleuser" && stream.CurrentItem?.View.Clip.id == "1003"));
            Assert.Null(Object.FindObjectOfType<UIWelratraSettingViewController>());
        }

        [Fact]
        public void AConcernIsSentWithItsTypeAndMessageButNotEmpty()
        {
            OpenSettings();
            // Only usage events recorded after this count are examined, so nothing logged during
            // start-up can match.
            int from = Backend.UsageEvents.Count;
            Commands.Tap("OPEN_REPORT_CONCERN");
            Assert.True(Engine.RunUntil(() => Current is UIWelratraReportAConcernViewController));
            // the form's changes end at its own controller
            Assert.DoesNotContain("[Exception]", Log(() =>
            {
                // Opens the concern-type dropdown. The 0.2 second run lets its items appear before
                // the Offensive item is tapped.
                Commands.Tap("CONCERN_TYPE");
                Engine.RunFor(0.2f);
                Commands.Tap("Item 2: Offensive");
            }));
            // Submitting with no message must leave the report form current, as the next check
            // shows.
            Commands.Tap("m_Submit");
            Engine.RunFor(1f);
            Assert.IsType<UIWelratraReportAConcernViewController>(Current);

            Commands.Type("CONCERN_MESSAGE", "rude clip");
            Commands.Tap("m_Submit");
            // The Offensive type becomes the event name userReportOffensive, and the typed message
            // travels as its detail.
            Assert.True(Engine.RunUntil(() => Backend.UsageEvents.Skip(from).Any(e => (string)e["event"] == "userReportOffensive" && (string)e["detail"] == "rude clip")));
            Assert.IsType<UIWelratraSettingViewController>(Current);
            // Exactly one userReport event since the start proves the empty submit sent nothing.
            Assert.Single(Backend.UsageEvents.Skip(from), e => ((string)e["event"]).StartsWith("userReport"));
        }

        // The quit button ends the app; a server switched since the start clears what the app saved, keeping the choice.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QuitClearsTheSavedStateOnlyWhenTheServerChanged(bool switched)
        {
            OpenSettings();
            if (switched)
            {
                // Switching to the staging server after start-up is what makes the quit clear the
                // saved state.
                Commands.Tap("DEV_USE_STAGING");
            }
            // A short run lets the switch take effect before the quit is tapped.
            Engine.RunFor(0.2f);
            Commands.Tap("QuitApplication");
            Assert.True(Engine.RunUntil(() => Engine.QuitRequested));
            // With the switch, USER_ID and Session.json are gone while SERVER holds 1. Without it,
            // both stay and SERVER reads back its default of 0.
            Assert.Equal(!switched, PlayerPrefs.HasKey("USER_ID"));
            Assert.Equal(!switched, File.Exists(Path.Combine(Application.persistentDataPath, "Session.json")));
            Assert.Equal(switched ? 1 : 0, PlayerPrefs.GetInt("SERVER", 0));
        }
    }
}
