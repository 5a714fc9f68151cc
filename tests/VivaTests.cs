/*
 * Builds the scene through the preloader, waits for the stream view to show a clip, taps
 * boost-toggle and waits until some backend user's likes hold that clip's id. It then taps through
 * a fixed button sequence to the Viva home view and checks that its feed lists only that clip's
 * title.
 */
using System;
using System.Linq;
using Host;
using StandIn;
using UnityEngine.UIElements;
using Welratra.UI;
using Xunit;

namespace Tests
{
    // The UI Toolkit screen set: sign-up and login back and forth, then as a guest past the notifications offer to the
    // home feed of the liked clips.
    public class VivaTests : HostTest
    {
        public VivaTests(BackendFixture fixture) : base(fixture)
        {
            Setting("STANDIN_SCREENS", "viva");
        }

        [Fact]
        public void SignUpLoginAndAsAGuestToTheFeedOfLikedClips()
        {
            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIStreamView>()?.CurrentItem?.View != null, 15f));
            Clip clip = UnityEngine.Object.FindObjectOfType<UIStreamView>().CurrentItem.View.Clip;
            Commands.Tap("boost-toggle");
            // The like is confirmed on the backend before any navigation tap is made.
            Assert.True(Engine.RunUntil(() => Backend.Users.Any(u => u.Likes.Contains(clip.id))));

            foreach (string button in new[] { "button-goto-login", "button-goto-signup", "button-goto-login", "button-goto-signup", "button-continue-as-guest", "button-skip" })
            {
                Commands.Tap(button);
                // The short run gives each tapped screen time to open before the next tap.
                Engine.RunFor(0.2f);
            }
            UIVivaHomeView home = UnityEngine.Object.FindObjectOfType<UIVivaHomeView>();
            Assert.NotNull(home);
            ListView feed = home.GetComponent<UIDocument>().rootVisualElement.Q<ListView>("listView-feed");
            Assert.True(Engine.RunUntil(() => feed.childCount > 0, 5f));
            // The expected sequence has one element, so any extra or missing row fails.
            Assert.Equal(new[] { clip.title }, feed.Children().Select(row => row.Q<Label>("text-title").text));
        }
    }
}
