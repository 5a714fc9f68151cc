/*
 * Sends a reported concern at once, as the usage event named for its type.
 */
using System.Collections.Generic;
using Welratra.Analytics;
using Welratra.Enum;

namespace Welratra.Model
{
    public class ReportIssueModel : SimpleSingleton<ReportIssueModel>
    {
        /// <summary>
        /// Maps each of the six concern types to the event name it is logged under.
        /// </summary>
        private static readonly Dictionary<ConcernType, string> EVENTS = new Dictionary<ConcernType, string>
        {
            { ConcernType.Bug, Events.REPORT_CONCERN_BUG },
            { ConcernType.Spam, Events.REPORT_CONCERN_SPAM },
            { ConcernType.Offensive, Events.REPORT_CONCERN_OFFENSIVE },
            { ConcernType.Harassment, Events.REPORT_CONCERN_HARASSMENT },
            { ConcernType.VideoNotAvailable, Events.REPORT_VIDEO_NOT_AVAILABLE },
            { ConcernType.VideoCantLoad, Events.REPORT_CANT_LOAD }
        };

        public void Send(ConcernType type, Dictionary<string, object> parameters)
        {
            // The indexer throws KeyNotFoundException for any value outside the six mapped types,
            // such as an integer cast to ConcernType.
            Singleton<WelratraLoggers>.Instance.GeneralLogger.Log(EVENTS[type], parameters, true);
        }
    }
}
