// Stand-in for Firebase Cloud Messaging for Unity (Firebase.Messaging): token and opened message from STANDIN_PUSH_* settings, for the .NET build.
using System;
using System.Collections.Generic;
using System.Text;
using StandIn;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string From { get; internal set; }
        public IDictionary<string, string> Data { get; internal set; } = new Dictionary<string, string>();
        public byte[] RawData { get; internal set; }
        public bool NotificationOpened { get; internal set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage msg) { Message = msg; }
        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    // A new subscriber gets, on the frame loop, the token in STANDIN_PUSH_TOKEN once the registration completes (a
    // moment after it subscribes) and the opened message in STANDIN_PUSH_OPENED (its data as `key=value&...`) at
    // once, when they are set.
    public static class FirebaseMessaging
    {
        const float RegistrationSeconds = 2f;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                var token = Plugins.Env("STANDIN_PUSH_TOKEN");
                if (token == null) return;
                float at = UnityEngine.Time.realtimeSinceStartup + RegistrationSeconds;
                PluginRunner.Every(() =>
                {
                    if (UnityEngine.Time.realtimeSinceStartup < at) return true;
                    value(null, new TokenReceivedEventArgs(token));
                    return false;
                });
            }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                var opened = Plugins.Env("STANDIN_PUSH_OPENED");
                if (opened == null) return;
                var msg = new FirebaseMessage { From = "standin-sender", RawData = Encoding.UTF8.GetBytes(opened), NotificationOpened = true };
                foreach (var pair in opened.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    msg.Data[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
                Engine.Post(() => value(null, new MessageReceivedEventArgs(msg)));
            }
            remove { }
        }
    }
}
