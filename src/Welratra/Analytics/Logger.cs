/*
 * Fans one event out to a list of services. The string overloads build a LogEvent with the current
 * user and session; the LogEvent overload then calls Send on every service and, when sendNow is
 * set, Flush on each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welratra.Analytics {
    public class Logger {
        public const bool PrintLog = true;
        private List<ILoggingService> m_Services = new List<ILoggingService>();


        public void Reset() {
            this.m_Services.Clear();
        }
        public void AddService(ILoggingService Service) {
            this.m_Services.Add(Service);
        }
        public void RemoveService(ILoggingService Service) {
            this.m_Services.Remove(Service);
        }
        public void Log(string eventString, bool sendNow = false) {
            this.Log(eventString, null, sendNow);
        }

        public void Log(string eventString, Dictionary<string, object> payload, bool sendNow = false) {
            try {
                // A user id of 0 and a null session mean no user and no session, and
                // LogEvent.ToDictionary then omits those keys.
                LogEvent _logevent = new LogEvent(eventString) {
                    UserID = LoginManager.Instance.currentCredentials?.id ?? 0,
                    SessionID = SessionManager.Instance.CurrentSession?.SessionID,
                    Payload = payload ?? new Dictionary<string, object>()
                };
                if (Logger.PrintLog) {
                    Debug.Log("Logger: Event Logged\n\n" + _logevent.ToString());
                }

                this.Log(_logevent, sendNow);

            }
            catch (Exception e) {
                // Any failure while building or sending is only logged, so callers of the string
                // overloads never see an exception. The LogEvent overload has no such guard.
                Debug.LogError("Logger: " + e.ToString());
            }
        }
        public void Log(LogEvent log, bool sendnow = false) {
            if (this.m_Services.Count == 0) {
                Debug.LogWarning("Logger: no services added, event will not be logged \n" + log);
            }
            this.m_Services?.ForEach(x => x.Send(log));
            if (sendnow) {
                this.m_Services?.ForEach(x => x.Flush());
            }
        }

        
    }
}
