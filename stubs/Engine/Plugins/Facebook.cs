// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, login, Graph "/me" and app events from STANDIN_FACEBOOK_* settings, for the .NET build.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }

        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions?.ToList() ?? new List<string>();
        }
    }

    // STANDIN_FACEBOOK_LOGIN: `cancel` (default) or `<userId>:<token>`; STANDIN_FACEBOOK_NAME / STANDIN_FACEBOOK_EMAIL answer "/me".
    public sealed class FB
    {
        static FB() => Plugins.OnReset += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; };

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        public static string AppId => Plugins.Env("STANDIN_FACEBOOK_APP_ID", "100000000000000");
        public static string ClientToken => Plugins.Env("STANDIN_FACEBOOK_CLIENT_TOKEN", "standin-client-token");

        /// <summary>
        /// onHideUnity and authResponse are ignored, so the hide callback never fires here, unlike
        /// the SDK, which calls it when its own dialogs take the screen.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Engine.Post(() => { IsInitialized = true; onInitComplete?.Invoke(); });
        }

        public static void ActivateApp() => Plugins.Log("[Facebook] activate app");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
            LogIn(permissions, callback);

        /// <summary>
        /// No login dialog is shown, and every requested permission is granted, whereas the SDK
        /// lets the user decline some.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var perms = permissions?.ToList() ?? new List<string>();
            Engine.Post(() =>
            {
                var result = new Result();
                if (!IsInitialized) result.Error = "Facebook SDK is not initialized";
                else
                {
                    string setting = Plugins.Env("STANDIN_FACEBOOK_LOGIN", "cancel");
                    int colon = setting.IndexOf(':');
                    if (setting == "cancel" || colon <= 0) result.Cancelled = true;
                    else
                    {
                        var token = new AccessToken(setting.Substring(colon + 1), setting.Substring(0, colon), DateTime.UtcNow.AddDays(60), perms);
                        AccessToken.CurrentAccessToken = result.AccessToken = token;
                        result.ResultDictionary["user_id"] = token.UserId;
                        result.ResultDictionary["access_token"] = token.TokenString;
                        result.ResultDictionary["granted_permissions"] = string.Join(",", perms);
                    }
                    if (result.Cancelled) result.ResultDictionary["cancelled"] = "true";
                }
                Plugins.Log($"[Facebook] login {(result.Cancelled ? "cancelled" : result.Error ?? result.AccessToken.UserId)}");
                callback?.Invoke(result);
            });
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>
        /// Nothing goes over the network: only the "/me" path is answered, from settings, and
        /// method and formData are ignored, unlike the SDK, which sends the request to the Graph
        /// API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Engine.Post(() =>
            {
                var result = new Result();
                var token = AccessToken.CurrentAccessToken;
                var path = (query ?? "").Split('?')[0].Trim('/');
                if (token == null) result.Error = "An active access token must be used to query information about the current user.";
                else if (path != "me") result.Error = $"Unsupported get request: {query}";
                else
                {
                    var fields = query.Contains("fields=") ? query.Substring(query.IndexOf("fields=") + 7).Split('&')[0].Split(',') : new[] { "id", "name" };
                    var me = new Dictionary<string, string>
                    {
                        ["id"] = token.UserId,
                        ["name"] = Plugins.Env("STANDIN_FACEBOOK_NAME", "Facebook User " + token.UserId),
                        ["email"] = Plugins.Env("STANDIN_FACEBOOK_EMAIL", token.UserId + "@facebook.example"),
                    };
                    foreach (var f in fields.Select(Uri.UnescapeDataString))
                        if (me.TryGetValue(f, out var v)) result.ResultDictionary[f] = v;
                }
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// The event is only written to the log, when STANDIN_LOG is 1, whereas the SDK sends it to
        /// Facebook.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Plugins.Log($"[Facebook] event {logEvent} {valueToSum} {(parameters == null ? "" : string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)))}");
        }
    }
}
