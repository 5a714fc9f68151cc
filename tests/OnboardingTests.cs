/*
 * Drives the app from its preloader to the sign-up screen and checks two things: how many
 * onboarding pages the scroll snap holds on a first start and on a later one, and that the intro
 * video is copied from streaming assets to persistent data and played from that copy. OpenSignUp
 * is the shared entry point. It installs the scene builder, waits for the stream to show an item,
 * then taps from the profile button to the sign-up view and returns it. Both tests call it before
 * they assert anything.
 */
using System.IO;
using Framework.UI;
using Host;
using Norvanor.Player;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Welratra.UI;
using Welratra.UI.SignUp;
using Xunit;

namespace Tests
{
    // The sign-up screen's onboarding pages and its intro video.
    public class OnboardingTests : HostTest
    {
        public OnboardingTests(BackendFixture fixture) : base(fixture)
        {
        }

        // The app starts and a guest opens the sign-up screen from the profile button.
        static UIWelratraSignupView OpenSignUp()
        {
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            // The stream must have a current item before the profile button is tapped. The
            // 15-second limit fails the test with "no stream" instead of leaving it waiting.
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIStreamView>()?.CurrentItem != null, 15f), "no stream");
            Commands.Tap("OPEN_PROFILE");
            Engine.RunFor(0.5f);
            Commands.Tap("SIGNUP_INSTEAD");
            UIWelratraSignupView view = Object.FindObjectOfType<UIWelratraSignupView>();
            Assert.True(Engine.RunUntil(() => view.gameObject.activeInHierarchy));
            Engine.RunFor(0.5f);
            return view;
        }

        /// <summary>
        /// childCount also counts inactive children, so a count of 1 means the seen pages are not
        /// children at all, not merely hidden.
        /// </summary>
        static int Pages(UIWelratraSignupView view) => view.GetComponentInChildren<HorizontalScrollSnap>().transform.childCount;

        [Fact]
        public void FirstStartShowsEveryPageALaterStartOnlyTheUnseenOne()
        {
            Assert.Equal(3, Pages(OpenSignUp()));
            Assert.Equal(1, PlayerPrefs.GetInt("SIGN_UP_SCREEN_SEEN"));
            // a swipe to the left turns to the next page, which is logged
            Commands.Drag("m_Mood", new Vector2(-400f, 0f));
            Assert.Contains("nux_boostStep_view", PlayerPrefs.GetString(Welratra.Analytics.WelratraInternalLoggingService.PPREF_KEY_CACHE));

            // The second start shows a single page only if the seen flag asserted above outlives
            // Engine.Reset.
            Engine.Reset();
            Assert.Equal(1, Pages(OpenSignUp()));
        }

        [Fact]
        public void TheIntroVideoPlaysItsCopiedStreamingAsset()
        {
            string copy = Path.Combine(Application.persistentDataPath, "intro.mp4");
            // The copy is deleted first, so the byte comparison below proves that opening the
            // screen wrote it, not an earlier run.
            File.Delete(copy);
            SimpleVideoPlayer video = OpenSignUp().GetComponentInChildren<SimpleVideoPlayer>();
            Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "intro.mp4")), File.ReadAllBytes(copy));
            IPlayer player = Object.FindObjectOfType<VideoPlayerUtils>().GetComponentInChildren<IPlayer>();
            Assert.Equal("file://" + copy, player.VideoURL);
            Assert.True(Engine.RunUntil(() => player.Position > 500 && video.GetComponent<RawImage>().texture != null));
        }
    }
}
