// Shared plumbing for the plug-in stand-ins (settings, URL map, frame-loop runner, reset), for the .NET build.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace StandIn
{
    // STANDIN_URL_MAP: comma-separated `from=to` prefixes; the longest matching prefix is rewritten.
    public static class UrlMap
    {
        public static string Rewrite(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            string map = Environment.GetEnvironmentVariable("STANDIN_URL_MAP"), from = null, to = null;
            foreach (var pair in (map ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                string f = pair.Substring(0, eq).Trim();
                if (url.StartsWith(f, StringComparison.OrdinalIgnoreCase) && (from == null || f.Length > from.Length))
                { from = f; to = pair.Substring(eq + 1).Trim(); }
            }
            return from == null ? url : to + url.Substring(from.Length);
        }
    }

    // Static state of the plug-in stand-ins; Engine.Reset should call Plugins.Reset (tests).
    public static class Plugins
    {
        internal static event Action OnReset;
        public static void Reset() => OnReset?.Invoke();

        internal static string Env(string name, string fallback = null)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        // STANDIN_VIDEO_SECONDS: the length of every video (default 12); STANDIN_VIDEO_SIZE: `WxH` (default 1280x720).
        internal static double VideoSeconds =>
            double.TryParse(Env("STANDIN_VIDEO_SECONDS"), NumberStyles.Float, CultureInfo.InvariantCulture, out var s) && s > 0 ? s : 12.0;

        internal static (int w, int h) VideoSize
        {
            get
            {
                var p = (Env("STANDIN_VIDEO_SIZE") ?? "").Split('x');
                return p.Length == 2 && int.TryParse(p[0], out var w) && int.TryParse(p[1], out var h) && w > 0 && h > 0 ? (w, h) : (1280, 720);
            }
        }

        internal static void Log(string message)
        {
            if (Env("STANDIN_LOG") == "1") Debug.Log(message);
        }
    }

    // Hidden runner (as DOTween's own "[DOTween]" object) that drives tweens and video players each frame.
    internal sealed class PluginRunner : MonoBehaviour
    {
        static PluginRunner s_Runner;
        static readonly List<Func<bool>> s_Frame = new List<Func<bool>>();

        // The callback runs every frame until it returns false.
        internal static void Every(Func<bool> frame)
        {
            if (!s_Runner)
            {
                s_Frame.Clear();
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<PluginRunner>();
            }
            s_Frame.Add(frame);
        }

        void Update()
        {
            foreach (var f in s_Frame.ToArray())
            {
                bool keep;
                try { keep = f(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) s_Frame.Remove(f);
            }
        }
    }
}
