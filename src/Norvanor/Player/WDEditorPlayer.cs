/*
 * Wraps a UniversalMediaPlayer component on the same GameObject behind the IPlayer contract for
 * editor playback. Awake caches the component and subscribes to its end-reached, buffering,
 * prepared and error events, so Awake must run before any other member is used. Those handlers
 * record flags that the State getter reads, and the error text. Prepare sets the path and starts the
 * plugin's preparation, and OnPrepare applies the stored start position once the plugin reports the
 * video prepared. Pause and Stop set sticky flags read by Playback (Stop clears the pause), and
 * Reset clears those flags along with the error text.
 */
using UMP;
using UnityEngine;
using UnityEngine.Events;

namespace Norvanor.Player
{
    /// <summary>
    /// RequireComponent guarantees that the component fetched in Awake exists.
    /// </summary>
    [RequireComponent(typeof(UniversalMediaPlayer))]
    public class WDEditorPlayer : IPlayer
    {
        #region Variables and Constants

        protected UniversalMediaPlayer _universalMediaPlayer;

        /// <summary>
        /// Set by the end-reached callback and cleared only by Reset.
        /// </summary>
        protected bool _endReached = false;
        /// <summary>
        /// Latest value from the buffering callback; State treats anything below 100 as still
        /// buffering.
        /// </summary>
        protected float _bufferAmount = 0;
        protected bool _paused;
        protected bool _stopped;

        #endregion Varibles and Constants

        #region Class Implementation

        public override long Position
        {
            get
            {
                return _universalMediaPlayer.Time;
            }
            set
            {
                _universalMediaPlayer.Time = value;
            }
        }
        public override long BufferedPosition { get; protected set; }
        public override long VideoDuration
        {
            get
            {
                return _universalMediaPlayer.Length;
            }
        }
        /// <summary>
        /// The checks are ordered by priority: an ended video reports Ended even if the plugin
        /// still says it is ready, and Buffering is reached only when the plugin is neither
        /// playing, ready nor parsing. For example, with _bufferAmount at 40 and the plugin idle
        /// the result is Buffering; at 100 it is Idle.
        /// </summary>
        public override PlayerState State
        {
            get
            {
                if (_endReached)
                    return PlayerState.Ended;

                if (_universalMediaPlayer.IsPlaying || _universalMediaPlayer.IsReady)
                    return PlayerState.Ready;

                if (_universalMediaPlayer.IsParsing)
                    return PlayerState.Preparing;

                if (_bufferAmount < 100)
                    return PlayerState.Buffering;

                return PlayerState.Idle;
            }
        }
        /// <summary>
        /// IsPlaying is checked before the flags, so a paused or stopped video that plays again
        /// reports Playing even though _paused stays set until Stop or Reset, and _stopped until
        /// Reset.
        /// </summary>
        public override PlaybackState Playback
        {
            get
            {
                if (_universalMediaPlayer.IsPlaying)
                    return PlaybackState.Playing;
                if (_paused)
                    return PlaybackState.Paused;
                if (_stopped)
                    return PlaybackState.Stopped;

                return PlaybackState.NONE;
            }
        }
        public override bool IsTextureReady
        {
            get
            {
                return _universalMediaPlayer.IsReady;
            }
        }
        public override GameObject[] VideoRenderingObjects
        {
            set
            {
                _universalMediaPlayer.RenderingObjects = value;
            }
        }
        public override string VideoID { get; protected set; }
        public override string VideoURL { get; protected set; }
        public override int Width
        {
            get
            {
                return _universalMediaPlayer.VideoWidth;
            }
        }
        public override int Height
        {
            get
            {
                return _universalMediaPlayer.VideoHeight;
            }
        }
        public override int Volume
        {
            get
            {
                // The plugin's volume is cast to int, which drops any fraction.
                return (int)_universalMediaPlayer.Volume;
            }
            set
            {
                _universalMediaPlayer.Volume = value;
            }
        }

        public override string ErrorPlayingVideo
        {
            get
            {
                return _errorPlayingVideo;
            }
        }

        public override void Pause()
        {
            _universalMediaPlayer.Pause();
            _paused = true;
        }

        public override void Play()
        {
            _universalMediaPlayer.Play();
        }

        public override void Stop()
        {
            _universalMediaPlayer.Stop();
            _paused = false;
            _stopped = true;
        }

        #region Mono Implementation

        private void Awake()
        {
            _universalMediaPlayer = GetComponent<UniversalMediaPlayer>();

            //register player events
            _universalMediaPlayer.AddEndReachedEvent(() => {
                _endReached = true;
            });
            _universalMediaPlayer.AddBufferingEvent((x) =>
            {
                _bufferAmount = x;
            });
            _universalMediaPlayer.AddPreparedEvent(OnPrepare);
            _universalMediaPlayer.AddEncounteredErrorEvent(() =>
            {
                OnError("Error playing " + _universalMediaPlayer.Path);
            });
        }

        /// <summary>
        /// Runs from the plugin's prepared event. The value -1 means no start position; any other
        /// value is written directly to Time.
        /// </summary>
        private void OnPrepare(int width, int height)
        {
            if (_cachedSeekOnStart != -1) {
                _universalMediaPlayer.Time = _cachedSeekOnStart;
            }
        }

        private void OnError(string error)
        {
            _errorPlayingVideo = error;
        }

        #endregion Mono Implementation

        #endregion Class Implementation

        #region IPlayer Implementation

        public override void Prepare(string url, string id, long position_sec = -1, long buffer_sec = -1)
        {
            _universalMediaPlayer.Path = url;
            VideoURL = url;
            VideoID = id;
            _universalMediaPlayer.Prepare();
            // Stored for OnPrepare, which applies it when the prepared event arrives.
            _cachedSeekOnStart = position_sec;
            _errorPlayingVideo = "";
        }

        private long _cachedSeekOnStart = -1;
        private string _errorPlayingVideo;

        public override void SetID(string id)
        {
            VideoID = id;
        }

        public override BufferReturnCode Buffer(long position_sec, long buffer_sec)
        {
            return BufferReturnCode.NotSupported;
        }

        /// <summary>
        /// Clears only the URL, flags, buffer level and error text; VideoID, the plugin path and
        /// the cached start position are left as they were.
        /// </summary>
        public override void Reset()
        {
            VideoURL = "";
            _endReached = false;
            _bufferAmount = 0;
            _paused = false;
            _stopped = false;
            _errorPlayingVideo = "";
        }

        public override void SetRepeatMode(RepeatMode mode)
        {
            _universalMediaPlayer.Loop = mode != RepeatMode.Off;
        }

        #endregion IPlayer Implementation
    }
}
