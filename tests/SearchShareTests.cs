/*
 * Launches the app through a base test built with an extra argument, then drives the search
 * screen, the share button and deep links, and checks which clip plays on which branch. Search
 * opens the search screen, types the text, and returns the sorted names of the active clip and
 * show results, which the tests then tap by name. Branch reads the current tunable's branch id
 * from the session's stream. The last theory parses command strings directly, without the UI.
 */
using System;
using System.Linq;
using Framework.UI;
using Host;
using StandIn;
using UnityEngine;
using Welratra.UI;
using Xunit;

namespace Tests
{
    // Search from the stream, sharing a clip and a profile, deep links, and the commands that links become.
    public class SearchShareTests : HostTest
    {
        public SearchShareTests(BackendFixture fixture) : base(fixture, "60")
        {
        }

        /// <summary>
        /// Null when the stream has no current tunable.
        /// </summary>
        static string Branch => SessionManager.Instance.CurrentSession.Stream.CurrentTunable?.branchId;

        static string[] Search(string text)
        {
            Commands.Tap("OPEN_SEARCH");
            Engine.RunFor(0.5f);
            Commands.Type("search-field", text);
            Engine.RunFor(1f);
            // Only active result items count, so hidden items left over from an earlier search
            // drop out. Sorting by name keeps the comparison independent of the list's order.
            return UnityEngine.Object.FindObjectsOfType<UIView>().Where(v => (v is UIWelratraSearchClipItem || v is UIWelratraSearchTunableItem) && v.gameObject.activeInHierarchy)
                .Select(v => v.name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SearchListsMatchesAndATapPlaysTheClipOrTheShow()
        {
            Launch();
            // Matching ignores case and finds the text anywhere in a name, for example "Glass",
            // "Laughs", "Timelapse" and "Lake" all match "la".
            Assert.Equal(new[] { "Glass Bridge", "Laughs", "Morning Fog Timelapse", "Rain on the Lake" }, Search("la"));
            Commands.Tap("Glass Bridge");
            Assert.True(Engine.RunUntil(() => Playing == "1008"), "plays " + Playing);

            Assert.Empty(Search("zzqx"));
            // Upper-case TAS finds Tasty, and tapping a show switches the branch to its hashtag.
            Assert.Equal(new[] { "Tasty" }, Search("TAS"));
            Commands.Tap("Tasty");
            Assert.True(Engine.RunUntil(() => Branch == "#tasty" && Playing == "1010"), Branch + " plays " + Playing);

            // a publisher is listed with the shows
            Assert.Equal(new[] { "Northwind Studios" }, Search("northwind"));
            Commands.Tap("Northwind Studios");
            Assert.True(Engine.RunUntil(() => Branch == "publisher:northwind" && Playing != null), Branch + " plays " + Playing);

            // the Done button and the back key leave the search screen
            Search("la");
            // RootView is kept so its activity can still be checked after Done and the back key.
            UIView search = UnityEngine.Object.FindObjectOfType<UIWelratraSearchViewController>().RootView;
            Commands.Tap("m_Done");
            Assert.True(Engine.RunUntil(() => !search.gameObject.activeInHierarchy));
            Search("la");
            Engine.PressKey(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => !search.gameObject.activeInHierarchy));
        }

        [Fact]
        public void SharingAClipHandsItsLinkAndTitleToTheShareSheet()
        {
            Launch();
            string clip = Item.Clip.id, title = Item.Clip.title;
            Commands.Tap("share-button");
            // Waits until the share text holds the clip id between "/" and "?", which is where the
            // link's path ends.
            Assert.True(Engine.RunUntil(() => NativeShare.LastShare?.Contains("/" + clip + "?") == true));
            // The whole share sheet text is compared: app name and title, the link with
            // feature=sharing, then two empty parts.
            Assert.Equal($"[NativeShare] Welratra - {title} | https://share.backend.example/{clip}?feature=sharing |  | ", NativeShare.LastShare);
        }

        [Theory]
        [InlineData("https://share.backend.example/1010", "#laughs", "1010")]
        [InlineData("https://share.backend.example/?$deeplink_path=app%2Fplay%3Fbranch%3D%23wow", "#wow", "1007")]
        public void ADeepLinkPlaysItsClipOrChannel(string link, string branch, string clip)
        {
            // The link is set before launch, so the app opens it on start.
            Setting("STANDIN_DEEPLINK", link);
            Launch();
            // The first link plays its clip on the #laughs branch. The second carries the
            // percent-encoded path app/play?branch=#wow and plays that channel.
            Assert.True(Engine.RunUntil(() => Branch == branch && Playing == clip), Branch + " plays " + Playing);
        }

        [Theory]
        [InlineData("play?save_branch=1&new_branch=#wow", false, false, true, "1")]
        [InlineData("open?clip=1004", false, false, false, "1004")]
        [InlineData("play", false, false, false, null)]
        public void CommandsParseTheirQuery(string text, bool clip, bool branch, bool save, string first)
        {
            // Of the three cases, only the play query with save_branch=1 sets ShouldSaveBranch,
            // and none counts as a clip or branch play. The first parameter is the first query
            // value, which is null when there is no query.
            Command command = new Command(text);
            Assert.Equal((clip, branch, save), (command.IsPlayClip, command.IsPlayBranch, command.ShouldSaveBranch));
            Assert.Equal(first, command.parameters.Values.FirstOrDefault());
        }
    }
}
