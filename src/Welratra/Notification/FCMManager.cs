/*
 * Keeps the Firebase Cloud Messaging token in PlayerPrefs and logs an event through the general
 * logger when an opened notification arrives. Start loads the stored token before subscribing to
 * Firebase, so OnTokenReceived compares each incoming token with the saved one. Only a different
 * token is saved, reported through TokenReceiveEvent and logged. If startup throws, isDisabled
 * turns every other method into a no-op.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Messaging;
using Welratra.Analytics;

namespace Welratra.Notification
{
    public class FCMManager : Singleton<FCMManager>
    {
        private const string NOTIFICATION_TOKEN = "NOTIFICATION_TOKEN";

        /// <summary>
        /// Called with the new token only when it differs from the stored one.
        /// </summary>
        public UnityEngine.Events.UnityAction<string> TokenReceiveEvent;

        private string notificationToken = "";

        /// <summary>
        /// Set true when a stored token is loaded or a new one arrives. Only Start sets it back to
        /// false.
        /// </summary>
        public bool HasNewToken
        {
            get;
            private set;
        }

        public string NotificationToken
        {
            get { return notificationToken; }
        }

        bool isDisabled; // for unity editor crash due to FCMManager's exception

        void Start()
        {
            isDisabled = false;

            try
            {
                HasNewToken = false;
              Load();
              Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
              Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
            }

            catch (System.Exception e)
            {
                // From here on, Save, Load, the handlers and the logging methods all return at
                // once.
                isDisabled = true;
                Debug.LogWarning("FCMManager: Failed to start, " + e.Message);
            }
        }

        private void Save()
        {
            if (isDisabled) return;

            PlayerPrefs.SetString(NOTIFICATION_TOKEN, notificationToken);
        }

        private void Load()
        {
            if (isDisabled) return;

            if(PlayerPrefs.HasKey(NOTIFICATION_TOKEN))
            {
                notificationToken = PlayerPrefs.GetString(NOTIFICATION_TOKEN);
                HasNewToken = true;
            }
        }

        void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs eventArgs)
        {
            if (isDisabled) return;

            // A repeat of the loaded token does nothing, so the save, the event and the log run
            // only on a real change.
            if (notificationToken != eventArgs.Token)
            {
                HasNewToken = true;
                notificationToken = eventArgs.Token;
                Save();

                if (TokenReceiveEvent != null)
                {
                    TokenReceiveEvent(notificationToken);
                }

                LogFormattedMessage("Has new token : {0}", notificationToken);
            }
        }

        void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
        {
            if (isDisabled) return;

            this.LogFormattedMessage("New notification message received : {0} : {1}", e.Message.From, e.Message.RawData);

            // Only opened notifications are logged as events. Others are only written to the debug
            // log.
            if (e.Message.NotificationOpened == true)
            {
                LogNotificationOpenedEvent(e);
            }
        }

        void LogNotificationOpenedEvent(Firebase.Messaging.MessageReceivedEventArgs e)
        {
            if (isDisabled) return;

            LogEvent(Events.NOTIFICATION_OPENED);
        }

        void LogEvent(string eventString, Dictionary<string, object> payload = null)
        {
            if (isDisabled) return;

            WelratraLoggers.Instance.GeneralLogger.Log(eventString, payload);
        }

        void LogFormattedMessage(string message, params object[] parameters)
        {
            if (isDisabled) return;

            Debug.LogFormat("FCMManager : \n " + message, parameters);
        }

        bool IsAmazonDevice()
        {
            string deviceModel = UnityEngine.SystemInfo.deviceName;

            // Checks the text before the first slash, or else the text before the first space.
            // "Amazon Fire TV" and "Amazon/X" give true, while "My Amazon/X" gives false because
            // the slash rule takes precedence.
            if (deviceModel.Contains("/"))
            {
                if (deviceModel.Split('/')[0] == "Amazon")
                {
                    return true;
                }
            }
            else if (deviceModel.Contains(" "))
            {
                if (deviceModel.Split(' ')[0] == "Amazon")
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
