// Stand-in for Universal Media Player (UMP): a player clock with its events and a blank texture, and YouTube URL resolution, for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UMP
{
    /// <summary>
    /// Holds one lazily created settings asset and a media player whose state machine advances only
    /// in Update. The first frame after Prepare builds a texture of STANDIN_VIDEO_SIZE, reports
    /// buffering at 100 and puts the texture on the RawImage of each rendering object.
    /// VideoServices uses one regex to pull the ID out of a YouTube URL and returns a 360 and a 720
    /// entry. FindVideo then picks the highest resolution that is not above the limit.
    /// </summary>
    public class UMPSettings : ScriptableObject
    {
        static UMPSettings s_Instance;
        public static UMPSettings Instance => s_Instance ? s_Instance : (s_Instance = CreateInstance<UMPSettings>());
        public string YoutubeDecryptFunction = "";
    }

    // Prepare parses on the next frame (prepared event with the video size), then Time runs in ms while playing, up to
    // STANDIN_VIDEO_SECONDS; at the end it raises EndReached (or wraps with Loop). It plays every path: no error is raised.
    public class UniversalMediaPlayer : MonoBehaviour
    {
        enum State { Empty, Parsing, Ready, Playing, Paused, Ended }

        State m_State;
        int m_ParseFrame;
        bool m_PlayWhenReady, m_Ready;
        double m_TimeMs;
        Texture2D m_Texture;
        GameObject[] m_RenderingObjects;
        UnityAction<int, int> m_Prepared;
        UnityAction m_EndReached;
        UnityAction<float> m_Buffering;
        UnityAction m_EncounteredError;

        public string Path { get; set; }
        public bool Loop { get; set; }
        public float Volume { get; set; } = 50f;
        public bool IsParsing => m_State == State.Parsing;
        public bool IsReady => m_Ready;
        public bool IsPlaying => m_State == State.Playing;
        public long Length => m_Ready ? (long)(Plugins.VideoSeconds * 1000.0) : 0L;
        public int VideoWidth => m_Ready ? m_Texture.width : 0;
        public int VideoHeight => m_Ready ? m_Texture.height : 0;

        public long Time
        {
            get => (long)m_TimeMs;
            set => m_TimeMs = m_Ready ? Math.Clamp(value, 0L, Length) : Math.Max(0L, value);
        }

        public float Position
        {
            get => Length > 0 ? (float)(m_TimeMs / Length) : 0f;
            set => Time = (long)(Mathf.Clamp01(value) * Length);
        }

        public GameObject[] RenderingObjects
        {
            get => m_RenderingObjects;
            set { m_RenderingObjects = value; ShowTexture(); }
        }

        public void AddPreparedEvent(UnityAction<int, int> action) => m_Prepared += action;
        public void AddEndReachedEvent(UnityAction action) => m_EndReached += action;
        public void AddBufferingEvent(UnityAction<float> action) => m_Buffering += action;
        public void AddEncounteredErrorEvent(UnityAction action) => m_EncounteredError += action;

        public void Prepare()
        {
            m_Ready = false;
            m_PlayWhenReady = false;
            m_TimeMs = 0;
            m_State = State.Parsing;
            m_ParseFrame = UnityEngine.Time.frameCount;
        }

        public void Play()
        {
            switch (m_State)
            {
                case State.Empty: Prepare(); m_PlayWhenReady = true; break;
                case State.Parsing: m_PlayWhenReady = true; break;
                case State.Ended: m_TimeMs = 0; m_State = State.Playing; break;
                default: m_State = State.Playing; break;
            }
        }

        public void Pause()
        {
            m_PlayWhenReady = false;
            if (m_State == State.Playing) m_State = State.Paused;
        }

        public void Stop()
        {
            m_State = State.Empty;
            m_Ready = m_PlayWhenReady = false;
            m_TimeMs = 0;
        }

        void Update()
        {
            if (m_State == State.Parsing && UnityEngine.Time.frameCount > m_ParseFrame)
            {
                var (w, h) = Plugins.VideoSize;
                if (m_Texture == null || m_Texture.width != w || m_Texture.height != h) m_Texture = new Texture2D(w, h);
                m_Ready = true;
                m_State = State.Ready;
                m_Buffering?.Invoke(100f);
                m_Prepared?.Invoke(w, h);
                ShowTexture();
                if (m_PlayWhenReady) { m_PlayWhenReady = false; m_State = State.Playing; }
            }
            else if (m_State == State.Playing)
            {
                m_TimeMs += UnityEngine.Time.deltaTime * 1000.0;
                if (m_TimeMs >= Length)
                {
                    if (Loop && Length > 0) m_TimeMs %= Length;
                    else { m_TimeMs = Length; m_State = State.Ended; m_EndReached?.Invoke(); }
                }
            }
        }

        void ShowTexture()
        {
            if (!m_Ready || m_RenderingObjects == null) return;
            foreach (var go in m_RenderingObjects)
                if (go && go.GetComponent<RawImage>() is RawImage image && image) image.texture = m_Texture;
        }
    }
}

namespace UMP.Services
{
    public abstract class Video
    {
        public string Url { get; protected set; }
        public int Resolution { get; protected set; }
    }

    // YouTube pages resolve to one stream per resolution on a stand-in media host (nothing is fetched).
    public class VideoServices
    {
        static readonly Regex s_YouTube = new Regex(
            @"^(?:https?://)?(?:www\.|m\.)?(?:youtube\.com/(?:watch\?(?:.*&)?v=|embed/|shorts/|v/)|youtu\.be/)([A-Za-z0-9_-]+)", RegexOptions.IgnoreCase);

        public VideoServices(MonoBehaviour owner) { }

        public bool ValidUrl(string url) => url != null && s_YouTube.IsMatch(url);

        public IEnumerator GetVideos(string url, string id, Action<List<Video>> resultCallback, Action<string> errorCallback = null)
        {
            yield return null;
            var m = s_YouTube.Match(url ?? "");
            if (!m.Success) { errorCallback?.Invoke("Unsupported video service URL: " + url); yield break; }
            resultCallback?.Invoke(new List<Video> { new Youtube.YoutubeVideo(m.Groups[1].Value, 360), new Youtube.YoutubeVideo(m.Groups[1].Value, 720) });
        }

        public static Video FindVideo(List<Video> videos, int maxResolution, int maxBitrate) =>
            videos?.Where(v => v.Resolution <= maxResolution).OrderByDescending(v => v.Resolution).FirstOrDefault();
    }
}

namespace UMP.Services.Youtube
{
    public class YoutubeVideo : Video
    {
        internal YoutubeVideo(string videoId, int resolution)
        {
            Resolution = resolution;
            Url = $"https://video.youtube.example/videoplayback?v={Uri.EscapeDataString(videoId)}&res={resolution}";
        }

        public IEnumerator Decrypt(string decryptFunction = null, Action<string> errorCallback = null)
        {
            yield return null;
        }
    }
}
