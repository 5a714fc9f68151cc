// Stand-in for Unity's UnityEngine.Video.VideoPlayer (no decoding: a blank texture of the video size and a clock), for the .NET build.
using StandIn;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted, loopPointReached;
        /// <summary>
        /// errorReceived is never raised in this stub, so every url prepares and plays; Unity
        /// raises it when a source can't be opened or played.
        /// </summary>
        public event ErrorEventHandler errorReceived;

        bool m_Preparing, m_Ticking;
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => isPrepared ? Plugins.VideoSeconds : 0.0;
        public Texture texture { get; private set; }

        public void Prepare()
        {
            if (isPrepared || m_Preparing) return;
            m_Preparing = true;
            if (!m_Ticking) { m_Ticking = true; PluginRunner.Every(Frame); }
        }

        public void Play()
        {
            if (!isPrepared) { Prepare(); m_PlayWhenPrepared = true; return; }
            isPlaying = true;
        }
        bool m_PlayWhenPrepared;

        public void Pause() { isPlaying = false; m_PlayWhenPrepared = false; }

        public void Stop()
        {
            isPlaying = isPrepared = m_Preparing = m_PlayWhenPrepared = false;
            time = 0.0;
            texture = null;
        }

        bool Frame()
        {
            if (this == null) { m_Ticking = false; return false; }
            if (m_Preparing)
            {
                m_Preparing = false;
                isPrepared = true;
                var (w, h) = Plugins.VideoSize;
                texture = new Texture2D(w, h);
                prepareCompleted?.Invoke(this);
                if (m_PlayWhenPrepared) { m_PlayWhenPrepared = false; Play(); }
            }
            else if (isPlaying && isActiveAndEnabled)
            {
                time += Time.deltaTime;
                if (time >= length)
                {
                    time = isLooping ? time - length : length;
                    isPlaying = isLooping;
                    loopPointReached?.Invoke(this);
                }
            }
            return true;
        }
    }
}
