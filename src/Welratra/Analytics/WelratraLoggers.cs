/*
 * Owns the app's loggers and wires them to services at startup. One internal, one Facebook and one
 * Amplitude service are created once and added to both the general and the clip logger, so both
 * loggers share one internal queue. Unity's Start, focus changes and destroy then log the app
 * lifecycle through the general logger, and focus and exit events are flushed at once.
 */
using Framework.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Norvanor.Welratra.Components;
namespace Welratra.Analytics {
    public class WelratraLoggers : Singleton<WelratraLoggers> {
        public Logger GeneralLogger
        {
            get
            {
                return m_General;
            }
        }
        public ClipLogger ClipLogger
        {
            get
            {
                return m_Clip;
            }
        }


        private Logger m_General = new Logger();
        private ClipLogger m_Clip = new ClipLogger();
        /// <summary>
        /// This logger gets no services, so anything logged through it only produces the
        /// no-services warning.
        /// </summary>
        private VideoLogger m_Video = new VideoLogger();

        /// <summary>
        /// Calling Init again without DeInit adds every service a second time, so each event would
        /// be sent twice to each service.
        /// </summary>
        public void Init() {

            WelratraInternalLoggingService _welratraLoggingService = WelratraInternalLoggingService.SharedInstance;
            _welratraLoggingService.Init();

            FacebookLoggingService _fbLoggingService = new FacebookLoggingService();
            _fbLoggingService.Init();
            
            AmplitudeLoggingService _amplitudeLoggingService = new AmplitudeLoggingService();
            _amplitudeLoggingService.Init();
            
            //Register Services here
            //use general logger with multiple services for app tracking event
            m_General.AddService(_welratraLoggingService);
            m_General.AddService(_fbLoggingService);
            m_General.AddService(_amplitudeLoggingService);

            //Use the same service for tracking in app media content consumption
            m_Clip.AddService(_welratraLoggingService);
            m_Clip.AddService(_fbLoggingService);
            m_Clip.AddService(_amplitudeLoggingService);

        }
        public void DeInit() {
            m_General.Reset();
            m_Clip.Reset();
        }
        private void Start() {
            this.Init();

            // The install event is logged before launch, and the flag is cleared so that it is
            // logged only on the first run.
            if (Models.Instance.AppModel.IsFirstLaunch) {
                Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("app_install", false);
                Models.Instance.AppModel.IsFirstLaunch = false;
            }
            Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("launch", false);
        }
        private void OnApplicationFocus(bool has_focus) {
            try {
                if (has_focus) {
                    GeneralLogger.Log("foreground", true);
                }
                else {
                    GeneralLogger.Log("background", true);
                }
            }
            catch (NullReferenceException) {

            }
        }
        private void OnDestroy() {
            // sendNow flushes every service. The internal service keeps unsent events in its cache
            // if the report does not finish.
            GeneralLogger.Log("exit", true);
        }
        private IEnumerator WaitFor(Func<bool> predicate, Action callback) {
            while (!predicate()) {
                yield return null;
            }
            if (callback != null) {
                callback();
            }
        }
    }
    #region Services

    #endregion
}
