/*
 * Queues every event locally, keyed by its UUID, mirrors the queue to PlayerPrefs after each
 * change, and sends the queued events that no report is already carrying to the backend through
 * ContextService.ReportUsage. A send is tried every 300 seconds, whenever ten or more events are
 * queued, on SendError, and when a session appears after a send was held back for lack of one.
 * Only events confirmed by a successful report are removed, so failed batches stay queued and
 * survive restarts through the cache.
 */
using Framework.Common.Util;
using Framework.Global;
using Framework.Log;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Welratra.Analytics {
    public class WelratraInternalLoggingService : ILoggingService {
        public const float FlushInterval = 300f;
        public const float DispachAfterQueueCount = 10f;
        public const string PPREF_KEY_CACHE = "INTERNAL_LOGGING_SERVICE_CACHE";
        public const bool LogVerbose = false;

        private static WelratraInternalLoggingService m_Instance;
        public static WelratraInternalLoggingService SharedInstance {
            get {
                if (m_Instance == null) {
                    m_Instance = new WelratraInternalLoggingService();
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// The key is LogEvent.UUID and the value is the event already flattened by ToDictionary,
        /// so later changes to a LogEvent do not reach the queue.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> m_Queue = new Dictionary<string, Dictionary<string, object>>();
        private List<string> m_InFlight = new List<string>();
        private bool m_WaitingForSession;
        private bool m_Initiated;

        public void Init() {
            // Init must run before Send, because it replaces the queue with the cached one and
            // discards anything added earlier.
            if (m_Initiated) { return; }
            m_Initiated = true;
            m_Queue = ReadCache(PPREF_KEY_CACHE);
            Singleton<UniversalMonoBehaviour>.Instance.StartCoroutine(InvokeRepeatedly(FlushInterval, () => Flush()));
            Singleton<SessionManager>.Instance.AddListenerCurrentSessionChanged(CurrentSessionChanged);
        }
        private void CurrentSessionChanged(Session session) {
            //dispatch queued events once a session becomes available
            if (session != null && m_WaitingForSession) {
                Flush();
            }
        }
        public void Send(LogEvent logevent) {
            // Add throws if the same LogEvent is sent twice, because its UUID is already a key.
            m_Queue.Add(logevent.UUID, logevent.ToDictionary());
            WriteCache(PPREF_KEY_CACHE);
            // The float limit is compared with the int count, so the tenth queued event triggers a
            // flush.
            if (m_Queue.Count >= WelratraInternalLoggingService.DispachAfterQueueCount) {
                Flush();
            }
        }
        public void SendError(string errorString, string description = null, int severity = 1, string errorCode = "", List<KeyValuePair<string, string>> additionalParameters = null) {
            if (string.IsNullOrEmpty(errorCode)) {
                errorCode = "clientError";
            }

            LogEvent _error = new LogEvent(errorCode);
            Dictionary<string, object> _errorPayload = new Dictionary<string, object>();
            // The error event's own SessionID and UserID stay unset, so the session goes in
            // through the payload and no userid key is sent.
            if (!string.IsNullOrEmpty(SessionManager.Instance.CurrentSession?.SessionID)) {
                _errorPayload.Add("session", SessionManager.Instance.CurrentSession?.SessionID);
            }
            _errorPayload.Add("error", errorString);
            if (!string.IsNullOrEmpty(description)) {
                _errorPayload.Add("description", description);
            }
            _errorPayload.Add("severity", severity);

            if (additionalParameters?.Count > 0) {
                foreach (KeyValuePair<string, string> pair in additionalParameters) {
                    // Keys such as error or severity that are already in the payload make Add
                    // throw.
                    _errorPayload.Add(pair.Key, pair.Value);
                }
            }

            _error.Payload = _errorPayload;
            Send(_error);
            // Errors reach only this service, not Facebook or Amplitude, and are sent at once
            // rather than waiting for the batch limit.
            Flush();
        }

        public void Flush() {
            // if current session is null, wait
            if (string.IsNullOrEmpty(SessionManager.Instance.CurrentSession?.SessionID)) {
                m_WaitingForSession = true;
                return;
            }
            m_WaitingForSession = false;
            // The keys are captured now so that only these events are removed on success. Events
            // that an earlier report still carries are left out, and events queued while the report
            // is in flight stay for the next flush.
            List<string> _dispatched_events = m_Queue.Keys.Except(m_InFlight).ToList();
            Dictionary<string, object>[] _batch = _dispatched_events.Select(key => m_Queue[key]).ToArray();

            if (_batch.Count() > 0) {
                m_InFlight.AddRange(_dispatched_events);
                int _userid = LoginManager.Instance.currentCredentials.id.HasValue ? LoginManager.Instance.currentCredentials.id.Value : 0;
                ContextService.ReportUsage(SessionManager.Instance.CurrentSession?.SessionID, _userid, _batch, (success) => {
                    m_InFlight.RemoveAll(_dispatched_events.Contains);
                    if (success) {
                        RemoveEventsFromQueue(_dispatched_events.ToArray());
                    }
                });
            }
        }
        private void RemoveEventsFromQueue(string[] uuids) {
            m_Queue = m_Queue.Where(x => !uuids.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
            WriteCache(WelratraInternalLoggingService.PPREF_KEY_CACHE);
        }
        private bool WriteCache(string key) {
            string _cache = JsonConvert.SerializeObject(m_Queue);
            // The whole queue is rewritten on every change, so the stored text grows with the
            // number of unsent events.
            PlayerPrefs.SetString(key, _cache);
            return true;
        }
        private Dictionary<string, Dictionary<string, object>> ReadCache(string key) {
            string _cache = PlayerPrefs.GetString(key);
            if (!string.IsNullOrEmpty(_cache)) {
                return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(_cache);
            }
            return new Dictionary<string, Dictionary<string, object>>();
        }
        private IEnumerator InvokeRepeatedly(float intervalsec, Action callback) {
            // Real time ignores Time.timeScale. The first call comes one interval after Init, not
            // immediately.
            WaitForSecondsRealtime _wait = new WaitForSecondsRealtime(intervalsec);
            while (true) {
                yield return _wait;
                if (callback != null) {
                    callback();
                }
            }
        }
    }
}
