/*
 * Sends each event as a Facebook app event, passing CustomerValueIncrease as the value to sum and
 * the full ToDictionary map as the parameters.
 */
using System;
using System.Linq;
using Facebook.Unity;

namespace Welratra.Analytics {
    public class FacebookLoggingService : ILoggingService {
        public const bool LogVerbose = false;
        public void Init() {
            // FB.Init is skipped when the SDK is already initialised. FacebookManager's own init
            // then runs right after.
            if (!FB.IsInitialized) {
                FB.Init();
            }
            Singleton<FacebookManager>.Instance.Init((success) => {
                if (!success) {
                    UnityEngine.Debug.LogError("FacebookLoggingService: Failed to initialise");
                }
            });

            
        }
        public void Send(LogEvent logevent) {
            // Until FB.IsInitialized is true, events are dropped without any log.
            if (!FB.IsInitialized) { return; }

            try {
                FB.LogAppEvent(logevent.EventString, logevent.CustomerValueIncrease, logevent.ToDictionary());
                
            }
            catch (NullReferenceException e) {
                UnityEngine.Debug.LogError("FacebookLoggingService: Failed to log event. FB not initialised. \n Detailed Exception: \n" + e);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogError("FacebookLoggingService: Failed to log event because " + e);
            }
        }
        public void Flush() { }

    }
}
