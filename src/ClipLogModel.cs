/*
 * Forwards clip analytics events for the held Clip to the clip logger of WelratraLoggers, using
 * PlayTime and Duration whenever a call leaves those values out. Events are dropped when there is
 * no Clip or no logger instance.
 */
using System.Collections;
using System.Collections.Generic;
using Welratra.Analytics;


/// <summary>
/// Entity to hold data required for logs. 
/// </summary>
public class ClipLogModel
{
    public Clip Clip;
    public long PlayTime;
    public long Duration;

    public void LogEvent(string eventString, IDictionary<string, string> payload = null, long? playTime = null, long? duration = null, bool sendNow = false)
    {
        if (Clip == null || WelratraLoggers.Instance == null)
        {
            return;
        }

        // A clipStart event replaces any payload it was given with a detail of first or repeat.
        // The flag on the Clip is set afterwards, so only the first start for that Clip object
        // reads first and every later one reads repeat.
        if (eventString == "clipStart")
        {
            payload = new Dictionary<string, string> { 
                { "detail", Clip.hasPlayedCalledOnce ? "repeat" : "first" }
            };

            Clip.hasPlayedCalledOnce = true;
        }

        WelratraLoggers.Instance.ClipLogger.Log(eventString, Clip, payload, duration ?? Duration, playTime ?? PlayTime, sendNow);

    }
}
