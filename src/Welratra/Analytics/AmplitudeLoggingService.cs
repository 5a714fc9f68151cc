/*
 * Forwards events to Amplitude once AmplitudeManager reports ready, and keeps Amplitude's user id
 * in step with login changes.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Welratra.Analytics {
    public class AmplitudeLoggingService : ILoggingService {
        public const bool LogVerbose = false;

        public void Init() {
            Singleton<AmplitudeManager>.Instance.Init((success) => {
                if (success) {
                    // The listener is added only after a successful init, so credential changes
                    // before then do not update the Amplitude user id.
                    LoginManager.Instance.AddCredentialsChangedListner(OnCredentialsChanged);
                }
                else {
                    Debug.LogError("AmplitudeLoggingService: Failed to initialise");
                }
            });
        }
        public void Send(LogEvent logevent) {
            // Events sent before the manager is ready are dropped, not queued.
            if (!Singleton<AmplitudeManager>.Instance.IsReady) {
                Debug.LogError("AmplitudeLoggingService: Failed to log event. AmplitudeManager not initialised.");
                return;
            }
            try {
                Amplitude.Instance.logEvent(logevent.EventString, logevent.ToDictionary());
            }
            catch (Exception e) {
                Debug.LogError("AmplitudeLoggingService: Failed to log event because \n" + e);
            }
        }
        public void Flush() {
            
        }
        private void OnCredentialsChanged(UserCredentials oldUser, UserCredentials newUser) {
            int? _old_id = oldUser?.id;
            int? _new_id = newUser?.id;

            // Sets the id only when it differs and a user exists. A logout, where the new user is
            // null, leaves the previous id in place.
            if (_old_id != _new_id && newUser != null) {
                Amplitude.Instance.setUserId(newUser.id.Value.ToString());
            }
        }
    }
}
