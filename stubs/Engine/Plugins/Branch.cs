// Stand-in for the Branch Metrics Unity SDK (global namespace): session from STANDIN_DEEPLINK and short URLs on the share host, for the .NET build.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

public delegate void BranchCallbackWithUrl(string url, string error);
public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

public class BranchContentIndexMode
{
    public const int PUBLIC = 0;
    public const int PRIVATE = 1;
}

public class BranchContentMetadata
{
    readonly Dictionary<string, string> m_Custom = new Dictionary<string, string>();
    public BranchContentMetadata AddCustomMetadata(string key, string value) { m_Custom[key] = value; return this; }
    public Dictionary<string, string> GetCustomMetadata() => m_Custom;
}

public class BranchUniversalObject
{
    public string canonicalIdentifier = "";
    public string title = "";
    public string contentDescription = "";
    public string imageUrl = "";
    public int contentIndexMode = BranchContentIndexMode.PUBLIC;
    public BranchContentMetadata metadata = new BranchContentMetadata();
}

public class BranchLinkProperties
{
    public List<string> tags = new List<string>();
    public string feature = "";
    public string alias = "";
    public string channel = "";
    public string stage = "";
    public string campaign = "";
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
}

public class Branch : MonoBehaviour
{
    static string s_ShareHost;
    static BranchUniversalObject s_Referring;
    static bool s_Debug, s_TrackingDisabled;

    static Branch() => Plugins.OnReset += () => { s_ShareHost = null; s_Referring = null; s_Debug = s_TrackingDisabled = false; };

    // The host that short links are made on.
    public void Initialize(string shareHost) => s_ShareHost = shareHost;

    public static void setDebug() => s_Debug = true;
    /// <summary>
    /// The flag is only stored and reset in this stub, and nothing here reads it, so tracking goes
    /// on unchanged, unlike the Branch SDK.
    /// </summary>
    public static void setTrackingDisabled(bool value) => s_TrackingDisabled = value;
    public static BranchUniversalObject getLatestReferringBranchUniversalObject() => s_Referring;

    // Calls back once, on the frame loop, with the link in STANDIN_DEEPLINK (empty objects when the app was opened without one).
    public static void initSession(BranchCallbackWithBranchUniversalObject callback)
    {
        var link = Plugins.Env("STANDIN_DEEPLINK", "");
        Engine.Post(() =>
        {
            var buo = new BranchUniversalObject();
            var lp = new BranchLinkProperties();
            int q = link.IndexOf('?');
            string path = q < 0 ? link : link.Substring(0, q), query = q < 0 ? "" : link.Substring(q + 1);
            int scheme = path.IndexOf("://");
            if (scheme >= 0) path = path.Substring(scheme + 3).Split('/', 2).ElementAtOrDefault(1) ?? "";
            var last = path.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            if (last != null) buo.canonicalIdentifier = Uri.UnescapeDataString(last);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                switch (key)
                {
                    case "feature": lp.feature = value; break;
                    case "channel": lp.channel = value; break;
                    case "campaign": lp.campaign = value; break;
                    case "stage": lp.stage = value; break;
                    case "tags": lp.tags.Add(value); break;
                    case "$canonical_identifier": buo.metadata.AddCustomMetadata(key, value); break;
                    default:
                        if (key.StartsWith("$")) lp.controlParams[key] = value;
                        else buo.metadata.AddCustomMetadata(key, value);
                        break;
                }
            }
            if (link.Length > 0) s_Referring = buo;
            if (s_Debug) Debug.Log($"[Branch] session opened with '{link}'");
            callback?.Invoke(buo, lp, null);
        });
    }

    // https://<share host>/<canonicalIdentifier>?<link properties>, on the frame loop.
    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
    {
        // The link is built locally with no request to Branch's service. The same inputs always
        // give the same URL, alias only becomes a query parameter, and the only error reported is
        // a missing share host.
        string host = s_ShareHost;
        Engine.Post(() =>
        {
            if (string.IsNullOrEmpty(host)) { callback?.Invoke(null, "Branch is not initialized: no share host"); return; }
            var query = new List<KeyValuePair<string, string>>();
            void Add(string key, string value) { if (!string.IsNullOrEmpty(value)) query.Add(new KeyValuePair<string, string>(key, value)); }
            var lp = linkProperties ?? new BranchLinkProperties();
            Add("feature", lp.feature); Add("channel", lp.channel); Add("campaign", lp.campaign); Add("stage", lp.stage); Add("alias", lp.alias);
            foreach (var tag in lp.tags) Add("tags", tag);
            foreach (var p in lp.controlParams) Add(p.Key, p.Value);
            string root = host.Contains("://") ? host.TrimEnd('/') : "https://" + host.TrimEnd('/');
            string url = root + "/" + Uri.EscapeDataString(universalObject?.canonicalIdentifier ?? "");
            if (query.Count > 0) url += "?" + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            callback?.Invoke(url, null);
        });
    }
}
