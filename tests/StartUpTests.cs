/*
 * Checks the start-up hello handshake with the backend and how NetworkConnection and the preloader
 * react to each kind of answer. Start builds only the preloader and swaps in a scene builder that
 * records the requested scene name and returns true. A test can then see whether the preloader
 * asked for the main scene without that scene being built. Backend.Mode picks the answer the
 * backend gives, and InfoText reads the preloader's info label through its field name.
 */
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Welratra.UI.BackendError;
using Welratra.UI.Preloader;
using Xunit;

namespace Tests
{
    // The app starts: the hello handshake, and what each answer of the backend does to it.
    public class StartUpTests : HostTest
    {
        /// <summary>
        /// Stays null until the preloader requests a scene.
        /// </summary>
        string m_RequestedScene;

        public StartUpTests(BackendFixture fixture) : base(fixture)
        {
        }

        void Start()
        {
            Scenes.BuildPreloader();
            // The scene name is recorded and true returned, so the preloader's request appears to
            // succeed while nothing is built.
            Engine.SceneBuilder = name => { m_RequestedScene = name; return true; };
        }

        [Fact]
        public void HelloIsAnsweredAndThePreloaderAsksForTheMainScene()
        {
            Start();
            Text infoText = InfoText();
            // The wait ends once any scene is requested; the checks below then require it to be
            // the main scene.
            Assert.True(Engine.RunUntil(() => m_RequestedScene != null));

            Assert.Equal(Scenes.MAIN, m_RequestedScene);
            Assert.Equal(NetworkConnectionState.healthy, NetworkConnection.Instance.state);
            // A healthy answer leaves the preloader's info text hidden.
            Assert.False(infoText.enabled);
            // The signature the client holds must be one of those the backend issued.
            Assert.Contains(NetworkConnection.Signature, Backend.Signatures);

            // The next call carries the decrypted signature: the backend refuses any other.
            string[] countries = null;
            Error error = null;
            // Both callback arguments are captured so the wait ends on an error too. NotEmpty then
            // fails the test if countries stayed null.
            CommService.GetSupportedCountries((c, e) => { countries = c; error = e; });
            Assert.True(Engine.RunUntil(() => countries != null || error != null));
            Assert.NotEmpty(countries);
        }

        [Theory]
        [InlineData("maintenance", NetworkConnectionState.downForMaintenance, true)]
        [InlineData("update", NetworkConnectionState.updateRequired, true)]
        [InlineData("banned", NetworkConnectionState.banned, true)]
        [InlineData("garbage", NetworkConnectionState.unreachable, false)]
        [InlineData("empty", NetworkConnectionState.healthy, false)]
        public void AnUnhealthyHelloKeepsThePreloader(string mode, NetworkConnectionState state, bool technicalError)
        {
            // The mode is set before Start, so the very first hello gets this answer.
            Backend.Mode = mode;
            // A copy taken before start-up, so only signatures issued during this test are counted
            // below.
            string[] before = Backend.Signatures.ToArray();
            // No answer, including a garbage or empty one, may make the client log an exception.
            Assert.DoesNotContain("[Exception]", Log(() =>
            {
                Start();
                Engine.RunFor(2f);
            }));

            Assert.Equal(state, NetworkConnection.Instance.state);
            Assert.False(NetworkConnection.Instance.IsReady);
            Assert.Null(m_RequestedScene);
            // The info text appears for maintenance, update and banned. A garbage answer leaves
            // the state unreachable and an empty one leaves it healthy, both without the text and
            // without readiness.
            Assert.Equal(technicalError, InfoText().enabled);
            // the hello is asked again after the scene's interval, not on every frame
            Assert.True(Backend.Signatures.Except(before).Count() <= 1);
        }

        [Fact]
        public void TheMainSceneShowsTheErrorScreenWhenTheHelloTurnsUnhealthyBeforeIt()
        {
            // Unlike Start, the real scene builder is used here, so the main scene loads after the
            // first healthy hello.
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            Assert.True(Engine.RunUntil(() => NetworkConnection.Instance.IsReady));
            // the hello is answered again while the preloader shows: the backend is down for maintenance now
            Backend.Mode = "maintenance";
            // A second hello, sent directly after readiness, brings back the maintenance answer.
            new HelloWebRequest().SendRequest();
            // The error screen is awaited with a 15f limit.
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIWelratraErrorView>() != null, 15f));

            UIWelratraErrorView view = Object.FindObjectOfType<UIWelratraErrorView>();
            // The title and description are read through their private fields to confirm the
            // maintenance wording is shown.
            Assert.Equal("Down for Maintenance", ((Text)Wiring.Get(view, "m_Title")).text);
            Assert.StartsWith("We're updating", ((Text)Wiring.Get(view, "m_Description")).text);
        }

        static Text InfoText()
        {
            // Wiring.Get reads the preloader view's infoText field by name.
            return (Text)Wiring.Get(Object.FindObjectOfType<UIWelratraPreloaderView>(), "infoText");
        }
    }
}
