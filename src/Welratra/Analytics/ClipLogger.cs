/*
 * Adds clip fields to an event's payload and passes the result to the inherited Logger pipeline.
 */
using Facebook.Unity;
using Welratra.Tuner.Components;
using System.Collections.Generic;

namespace Welratra.Analytics {
    public class ClipLogger : Logger {
        public void Log(string eventString, Clip clip, IDictionary<string, string> payload, long duration, long time, bool sendNow = false) {
            Dictionary<string, object> _payload = new Dictionary<string, object>();
            _payload.Add("clipid", clip.id);
            // time and duration arrive in milliseconds, and integer division truncates them to
            // whole seconds: 2999 becomes 2, and anything under 1000 becomes 0.
            _payload.Add("clip_time", time / 1000);
            _payload.Add("event_duration", duration / 1000);
            _payload.Add("clip_duration", clip.duration);
            _payload.Add("context", clip.context);

            if (payload != null) {
                foreach (KeyValuePair<string, string> _p in payload) {
                    // Add throws if a caller key repeats a clip key such as clipid, and that throw
                    // happens before Logger's try block.
                    _payload.Add(_p.Key, _p.Value);
                }
            }

            Log(eventString, _payload, sendNow);
        }
    }
}
