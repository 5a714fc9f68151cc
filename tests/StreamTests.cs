/*
 * Exercises the session, the clip stream, the player controls and channel changes against the
 * backend's catalogue, using keys, taps and drags fed through Engine and Commands. Model is the
 * current session's StreamModel, and Branch is its current tunable's branch ID. Plays waits until
 * a clip plays and its item has fully come in. Key presses a key and runs 0.2 seconds so the next
 * step sees the effect. Restart resets the engine and launches again, so what was saved carries
 * over. Errors counts clientError entries in the internal logging cache to measure retries while
 * the backend fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Backend;
using Framework.UI;
using Host;
using Newtonsoft.Json.Linq;
using Norvanor.UI;
using Norvanor.UniversalControl;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welratra.Analytics;
using Welratra.Model.Stream;
using Welratra.UI;
using Welratra.UI.Native;
using Xunit;

namespace Tests
{
    // The session, the clip stream, its player and controls, and changing channel, on the backend stand-in.
    public class StreamTests : HostTest
    {
        public StreamTests(BackendFixture fixture) : base(fixture, "60")
        {
        }

        static StreamModel Model => SessionManager.Instance.CurrentSession.Stream;
        /// <summary>
        /// Null when the stream has no current tunable.
        /// </summary>
        static string Branch => Model.CurrentTunable?.branchId;
        /// <summary>
        /// True while any active object named InViewChannelSelection exists.
        /// </summary>
        static bool SelectionShown => Engine.AllObjects.Any(go => go != null && go.name == "InViewChannelSelection" && go.activeInHierarchy);
        /// <summary>
        /// Single throws unless exactly one backend session has the client's session ID.
        /// </summary>
        StreamSession Session => Backend.Sessions.Single(s => s.Id == SessionManager.Instance.CurrentSession.SessionID);

        static void Restart()
        {
            Engine.Reset();
            Launch();
        }

        static void Key(KeyCode key)
        {
            Engine.PressKey(key);
            Engine.RunFor(0.2f);
        }

        // the clip plays, and its item has come into view
        static void Plays(string clipId)
        {
            // A TransitValue of 0 is taken as the item having finished moving in. The message
            // names what plays instead.
            Assert.True(Engine.RunUntil(() => Playing == clipId && Item.TransitValue == 0f), "plays " + Playing + ", not " + clipId);
            Engine.RunFor(0.2f);
        }

        static GameObject Selected => EventSystem.current.currentSelectedGameObject;
        /// <summary>
        /// Counts the occurrences of clientError in the cached log string, so the difference
        /// between two reads is the number of errors logged in between.
        /// </summary>
        static int Errors => Regex.Matches(PlayerPrefs.GetString(WelratraInternalLoggingService.PPREF_KEY_CACHE), "clientError").Count;

        /// <summary>
        /// The first catalogue clip whose branchID matches. First throws if the branch has no clip.
        /// </summary>
        string FirstClipOf(string branch) => (string)Backend.Catalogue.Clips.First(c => (string)c["branchID"] == branch)["id"];

        [Fact]
        public void ASessionStartsAndIsResumedAfterARestart()
        {
            Launch();
            string id = SessionManager.Instance.CurrentSession.SessionID;
            int sessions = Backend.Sessions.Count;

            Restart();

            // The same session ID and an unchanged backend session count show the saved session
            // was resumed, not recreated.
            Assert.Equal(id, SessionManager.Instance.CurrentSession.SessionID);
            Assert.Equal(sessions, Backend.Sessions.Count);
        }

        [Fact]
        public void ASessionTheBackendDoesNotKnowIsReplaced()
        {
            Launch();
            // The engine is reset without relaunching so the saved file can be edited before the
            // next launch reads it.
            Engine.Reset();
            string path = Path.Combine(Application.persistentDataPath, "Session.json");
            JObject saved = JObject.Parse(File.ReadAllText(path));
            // Gives the saved session an ID the backend has no record of.
            saved["m_session_id"] = "s-expired";
            File.WriteAllText(path, saved.ToString());

            Launch();

            Assert.NotEqual("s-expired", SessionManager.Instance.CurrentSession.SessionID);
            // The replacement session's ID is written back to Session.json.
            Assert.Equal(SessionManager.Instance.CurrentSession.SessionID, (string)JObject.Parse(File.ReadAllText(path))["m_session_id"]);
            Assert.NotNull(Session);
        }

        [Fact]
        public void TheStreamPlaysTheCurrentChannelsFirstClip()
        {
            Launch();

            // The stream is expected to start on the catalogue's first channel.
            string channel = (string)Backend.Catalogue.Channels[0]["branchId"];
            Assert.Equal(channel, Branch);
            Assert.Equal(FirstClipOf(channel), Playing);
            // The clip-name label shows the playing clip's title.
            Assert.Equal(Item.Clip.title, Item.GetComponentInChildren<UIClipName>().GetComponent<Text>().text);
            // A position above 500 shows playback is actually advancing.
            Assert.True(Engine.RunUntil(() => Item.Player.CurrentPosition > 500));
        }

        [Fact]
        public void ArrowKeysAndAFlickMoveThroughTheClips()
        {
            Launch();
            Key(KeyCode.UpArrow); // wakes the controls: the play toggle takes the focus

            // Right moves to the next clip and Left back again. A drag of -400 on the player
            // canvas, leftward, also moves forward.
            Key(KeyCode.RightArrow);
            Plays("1002");
            Key(KeyCode.LeftArrow);
            Plays("1001");
            Commands.Drag("ui-canvas-welratra-player", new Vector2(-400f, 0f));
            Plays("1002");
        }

        [Fact]
        public void AtTheEndOfAClipTheNextPlaysAndThenTheNextChannel()
        {
            // Each clip lasts one second, so clips end on their own.
            Setting("STANDIN_VIDEO_SECONDS", "1");
            Launch();
            RawImage icon = UnityEngine.Object.FindObjectOfType<Welratra.UI.UICurrentBranchIcon>().GetComponent<RawImage>();
            Texture first = icon.texture;

            // The first clip ends and 1002 follows with no input.
            Plays("1002");
            // The 20f limit leaves room for the channel's remaining clips to end before #chill is
            // reached.
            Assert.True(Engine.RunUntil(() => Branch == "#chill" && Item.Clip.branchID == "#chill" && Playing != null, 20f), "still on " + Branch);
            // the first channel's icon is freed once the next channel's is loaded
            Assert.True(Engine.RunUntil(() => first == null && icon.texture != null));
        }

        [Fact]
        public void TapKeysAndTheTimeSliderControlThePlayer()
        {
            Launch();
            // A tap on the player canvas pauses and shows the play icon; a second tap resumes.
            Commands.Tap("ui-canvas-welratra-player");
            Assert.True(Engine.RunUntil(() => !Item.Player.IsPlaying));
            Assert.True(Item.transform.Find("controls/play-toggle/play").gameObject.activeSelf);
            Commands.Tap("ui-canvas-welratra-player");
            Assert.True(Engine.RunUntil(() => Item.Player.IsPlaying));

            Key(KeyCode.P);
            // The pause from P is seen at once, while the resume is waited for.
            Assert.False(Item.Player.IsPlaying);
            Key(KeyCode.P);
            Assert.True(Engine.RunUntil(() => Item.Player.IsPlaying));

            long before = Item.Player.CurrentPosition;
            // F moves at least 10000 ahead. R then brings the position back below before + 5000,
            // so it went back from there.
            Key(KeyCode.F);
            Assert.True(Engine.RunUntil(() => Item.Player.CurrentPosition >= before + 10000));
            Key(KeyCode.R);
            Assert.True(Engine.RunUntil(() => Item.Player.CurrentPosition < before + 5000));

            // Up wakes the controls. The knob tap gives the slider the focus, so Right seeks by at
            // least 8000 instead of changing clip, and 1001 stays.
            Key(KeyCode.UpArrow);
            Commands.Tap("knob");
            before = Item.Player.CurrentPosition;
            Key(KeyCode.RightArrow);
            Assert.True(Engine.RunUntil(() => Item.Player.CurrentPosition >= before + 8000));
            Assert.Equal("1001", Item.Clip.id);
            // a drag of the knob seeks to where it is let go
            before = Item.Player.CurrentPosition;
            Commands.Drag("knob", new Vector2(-300, 0));
            // The drag of -300 moves the knob left, so the position must fall more than 5000 below
            // where it was.
            Assert.True(Engine.RunUntil(() => Item.Player.CurrentPosition < before - 5000), "at " + Item.Player.CurrentPosition);

            // a tap is a touch: once it ends the controls fade and the play toggle takes the focus, so arrows switch clips
            Engine.RunFor(3.5f);
            Commands.Tap("knob");
            Assert.True(Engine.RunUntil(() => Selected == Item.transform.Find("controls/play-toggle").gameObject));
            Key(KeyCode.RightArrow);
            Plays("1002");
        }

        [Fact]
        public void PickingAChannelChangesBranchPlaysItAndShowsItsIcon()
        {
            Launch();
            Welratra.UI.UICurrentBranchIcon icon = UnityEngine.Object.FindObjectOfType<Welratra.UI.UICurrentBranchIcon>();
            // the icon keeps its pictures in the cache shared by every image
            Wiring.Set(icon, "m_KeepRuntimeTextureCache", true);
            // Escape opens the selection and closes it again, and the clip plays on
            string clip = Playing;
            Key(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => SelectionShown));
            Key(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => !SelectionShown));
            Assert.Equal(clip, Playing);

            Commands.Tap("OPEN_CHANNEL_SELECTION");
            // The selection's items are awaited, since they appear only after it opens.
            Assert.True(Engine.RunUntil(() => Commands.Find("item-2") != null));

            Commands.Tap("item-2");

            Assert.True(Engine.RunUntil(() => Branch == "#wow"));
            Plays(FirstClipOf("#wow"));
            Assert.True(Engine.RunUntil(() => icon.GetComponent<RawImage>().enabled));
            // The icon's private m_ImageUrl, read by reflection, must equal the channel's icon URL
            // in the catalogue.
            Assert.Equal((string)Backend.Catalogue.Channel("#wow")["assets"]["other"]["icon"], typeof(UIURLImage).GetField("m_ImageUrl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icon));

            // a tap around the selection dismisses it
            Commands.Tap("OPEN_CHANNEL_SELECTION");
            Assert.True(Engine.RunUntil(() => Commands.Find("item-2") != null));
            // Tapping the dismiss area destroys the selection view.
            Commands.Tap("ChannelSelectionDismissArea");
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIWelratraChannelSelectionView>() == null));
            // the selection's icons, made anew when it opens again, leave the cached picture the branch icon shows
            Key(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => SelectionShown));
            Assert.True(icon.GetComponent<RawImage>().texture != null);

            // the in-view selection is the tall screen's: turned wide, the phone closes it
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Assert.True(Engine.RunUntil(() => !SelectionShown));
        }

        [Fact]
        public void ThePublisherButtonPlaysThePublishersChannel()
        {
            Launch();
            string clip = Playing;
            // The channel tied to catalogue publisher 501.
            string channel = (string)Backend.Catalogue.Publisher(501)["tunable"]["branchId"];

            Commands.Tap("publisher-button");

            Assert.True(Engine.RunUntil(() => Branch == channel));
            // The same clip plays on in the publisher's channel, and that channel joins the
            // model's tunables.
            Plays(clip);
            Assert.Contains(Model.AllTunables, t => t?.branchId == channel);
        }

        [Fact]
        public void WhileTheBackendFailsTheStreamAsksAgainAfterAPause()
        {
            Launch();
            // The search runs while the backend still answers, so Glass Bridge is listed before
            // the failures begin.
            Commands.Tap("OPEN_SEARCH");
            Engine.RunFor(0.5f);
            Commands.Type("search-field", "glass");
            Engine.RunFor(1f);
            Backend.Mode = "banned";
            int errors = Errors;

            // a clip picked in the search and the channels' clips, fetched as at the start, fail: each is asked for again after a pause
            Commands.Tap("Glass Bridge");
            // Fetching every branch again adds the channels' failing requests to the picked
            // clip's.
            Model.FetchAllBranches();
            Engine.RunFor(1.5f);
            // Two to four new errors in 1.5 seconds; requests repeated on every frame would log
            // far more.
            Assert.InRange(Errors - errors, 2, 4);

            Backend.Mode = "normal";
            // Once the backend answers again, the picked clip 1008 plays.
            Plays("1008");
        }

        [Theory]
        [InlineData("CONTINUE", true)]
        [InlineData("CANCEL", false)]
        public void TheProviderButtonAsksBeforeOpeningTheProvidersPage(string answer, bool opens)
        {
            Launch();
            Key(KeyCode.UpArrow);
            Key(KeyCode.RightArrow);
            // Clip 1002 has a provider action, so its provider button asks first.
            Plays("1002");
            // The true argument includes inactive children, since the dialog is hidden until
            // asked.
            UIWelratraDialogBoxViewController dialog = UnityEngine.Object.FindObjectOfType<UIWindow>().GetComponentInChildren<UIWelratraDialogBoxViewController>(true);
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The console is captured because an opened URL shows up only as a console line.
            // finally restores it even when an assertion fails.
            Console.SetOut(output);
            try
            {
                Commands.Tap("provider-button");
                Assert.True(Engine.RunUntil(() => dialog.RootView.gameObject.activeInHierarchy));
                Commands.Tap(answer);
                Assert.True(Engine.RunUntil(() => !dialog.RootView.gameObject.activeInHierarchy));
            }
            finally
            {
                Console.SetOut(console);
            }
            string url = (string)Backend.Catalogue.Clip("1002")["actions"][0]["url"];
            // The console line appears only when the answer is CONTINUE.
            Assert.Equal(opens, output.ToString().Contains("[Application.OpenURL] " + url));

            // the item, on to a clip without a provider, shows no provider button
            UIStreamItemView item = Item;
            // Presses Right on each check until the item shows a clip other than 1002, with a 15f
            // limit.
            Assert.True(Engine.RunUntil(() => { Engine.PressKey(KeyCode.RightArrow); return item.Clip.id != "1002"; }, 15f));
            Assert.Null(item.Clip.providerAction);
            Assert.False(item.GetComponentInChildren<UIProviderIcon>(true).GetComponent<RawImage>().enabled);
        }

        [Fact]
        public void OnATvTheCentrePausesMenuOpensTheChannelSelectionArrowsTuneAndEscapeQuits()
        {
            // The device setting comes before Reset and Launch, so the app starts as a TV.
            Setting("STANDIN_DEVICE", "androidtv");
            Engine.Reset();
            Launch();
            UIWelratraModalChannelSelectViewController selection = UnityEngine.Object.FindObjectOfType<UIWindow>().GetComponentInChildren<UIWelratraModalChannelSelectViewController>(true);

            // the remote's centre submits to the selected play toggle (the first key wakes the controls)
            Key(KeyCode.UpArrow);
            // The controller's centre button pauses, and Return resumes.
            Key(KeyCode.JoystickButton0);
            Assert.True(Engine.RunUntil(() => !Item.Player.IsPlaying));
            Key(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => Item.Player.IsPlaying));

            Key(KeyCode.Menu);
            // The modal selection must be active and hold the universal control, so the arrows go
            // to it rather than the player.
            Assert.True(Engine.RunUntil(() => selection.RootView.gameObject.activeInHierarchy && UniversalControl.Instance.Current == (IUniversalControl)selection.RootView));
            // Right tunes the next channel, #chill, while the selection is open.
            Key(KeyCode.RightArrow);
            Assert.True(Engine.RunUntil(() => Branch == "#chill"));
            Key(KeyCode.Escape);

            // Escape on the TV asks the app to quit.
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void TheScreenListsTheActionButtonsAndNoHiddenButton()
        {
            Launch();
            // Commands.Screen returns a text listing of the tappable elements with their action
            // names.
            string screen = Commands.Screen();

            Assert.Contains("OPEN_PROFILE [action OPEN_PROFILE]", screen);
            // clip 1001 has no provider: its button's picture is hidden, and no touch reaches it
            Assert.DoesNotContain("provider-button", screen);
            // A tap on the hidden provider button opens no dialog.
            Commands.Tap("provider-button");
            Engine.RunFor(0.5f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<UIWelratraDialogBoxViewController>());
        }

        [Fact]
        public void TheDebugComponentsSearchByNameAndCycleTheirPanels()
        {
            // The debug setting brings up the debug components; logging puts the search results
            // into the captured log.
            Setting("STANDIN_DEBUG", "1");
            Setting("STANDIN_LOG", "1");
            Launch();
            Assert.Contains("Glass Bridge", Log(() =>
            {
                Commands.Type("search-by-name", "glass");
                Engine.RunFor(1f);
            }));

            Assert.NotNull(Commands.Find("fps"));
            // Menu moves to the next debug panel: the fps readout goes and the user-id panel shows
            // the current user's ID.
            Key(KeyCode.Menu);
            Assert.Null(Commands.Find("fps"));
            Assert.Equal(LoginManager.Instance.currentCredentials.id.ToString(), Commands.Find("user-id").GetComponent<Text>().text);
        }
    }
}
