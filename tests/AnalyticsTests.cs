using System;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Welratra.Analytics;
using Xunit;

namespace Tests
{
    // Usage events to the backend, likes from the stream, the push token and opened notifications.
    public class AnalyticsTests : HostTest
    {
        public AnalyticsTests(BackendFixture fixture) : base(fixture, "3")
        {
            m_From = Backend.UsageEvents.Count;
            m_EarlierSessions = Backend.Sessions.Select(session => session.Id).ToArray();
        }

        static string Session => SessionManager.Instance?.CurrentSession?.SessionID;
        readonly int m_From;
        readonly string[] m_EarlierSessions;
        // this test's events: what an earlier test's end still sends carries that test's session
        JObject[] Events => Backend.UsageEvents.Skip(m_From).Where(e => !m_EarlierSessions.Contains((string)e["session"])).ToArray();
        string[] Names => Events.Select(e => (string)e["event"]).ToArray();
        static string Cache => PlayerPrefs.GetString(WelratraInternalLoggingService.PPREF_KEY_CACHE);

        [Fact]
        public void UsageEventsReachTheBackendInOrder()
        {
            Launch();
            Assert.True(Engine.RunUntil(() => Names.Contains("clipEnd"), 15f));
            Commands.Background(0.5f);
            Assert.True(Engine.RunUntil(() => Names.Contains("foreground")));
            // on quit every object is destroyed: the loggers' own OnDestroy sends the exit event
            Application.Quit();
            Assert.True(Engine.RunUntil(() => Names.Contains("exit")));

            string[] names = Names;
            int[] at = new[] { "app_install", "launch", "tuned", "clipStart", "clipEnd", "background", "foreground", "exit" }.Select(n => Array.IndexOf(names, n)).ToArray();
            Assert.DoesNotContain(-1, at);
            Assert.Equal(at.OrderBy(i => i), at);
            JObject end = Events.First(e => (string)e["event"] == "clipEnd");
            Assert.True((long)end["clip_time"] >= 2 && (long)end["clip_time"] <= (long)end["event_duration"], end.ToString());

            Engine.Reset();
            Launch();
            Assert.True(Engine.RunUntil(() => Names.Contains("clipStart")));
            // a report whose answer the quit cut off is sent again: the backend keeps each event once
            Assert.Single(Events, e => (string)e["event"] == "app_install");
            Assert.Equal(Events.Length, Events.Select(e => e.ToString()).Distinct().Count());
        }

        [Fact]
        public void AFailedSendKeepsTheEventsForTheNextOne()
        {
            Launch();
            Backend.Mode = "banned";
            Engine.SendApplicationPause(true);
            Engine.RunFor(1f);
            Assert.Contains("\"background\"", Cache);
            Assert.DoesNotContain("background", Names);

            Backend.Mode = "normal";
            Engine.SendApplicationPause(false);
            Assert.True(Engine.RunUntil(() => Names.Contains("foreground")));
            Engine.RunFor(0.5f);
            Assert.Equal(new[] { "background", "foreground" }, Names.Where(n => n.EndsWith("ground")).TakeLast(2));
            Assert.DoesNotContain("\"background\"", Cache);
        }

        [Fact]
        public void ThePushTokenReachesTheSessionAndAnOpenedNotificationIsLogged()
        {
            Launch();
            // the next start has a token: Firebase hands it once registered, after the session is back
            Engine.Reset();
            Setting("STANDIN_PUSH_TOKEN", "push-token-1");
            Setting("STANDIN_PUSH_OPENED", "title=Hello");
            Launch();

            Assert.True(Engine.RunUntil(() => Backend.Sessions.Single(s => s.Id == Session).DeviceToken == "push-token-1"));
            Engine.SendApplicationPause(true); // the event waits in the queue for the next send
            Assert.True(Engine.RunUntil(() => Names.Contains("notificationOpened")));
        }

        // The queue's rules: nine events wait, the tenth sends them all, the eleventh only itself while they are sent;
        // sendNow sends at once.
        [Theory]
        [InlineData(9, false, false)]
        [InlineData(10, false, true)]
        [InlineData(11, false, true)]
        [InlineData(1, true, true)]
        public void TheQueueSendsAtItsThresholdOrOnSendNow(int count, bool sendNow, bool sent)
        {
            Launch();
            Engine.RunFor(0.5f);
            var logger = WelratraLoggers.Instance.GeneralLogger;
            while (Cache != "{}")
            {
                logger.Log("flush", true);
                Engine.RunFor(0.5f);
            }
            // the service outlives a test as it would a scene: what an earlier test left queued is sent by now
            int from = Backend.UsageEvents.Count, repeated = Backend.RepeatedUsageEvents;
            for (int i = 0; i < count; i++)
            {
                logger.Log("queued", i == count - 1 && sendNow);
            }
            Engine.RunFor(1f);
            Assert.Equal(sent ? count : 0, Backend.UsageEvents.Skip(from).Count(e => (string)e["event"] == "queued"));
            Assert.Equal(sent, Cache == "{}");
            Assert.Equal(repeated, Backend.RepeatedUsageEvents);
        }
    }
}
