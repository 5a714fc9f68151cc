/*
 * Defines the abstract player contract that both the editor and Android players implement as
 * MonoBehaviours, so callers can hold one component type and swap implementations. A caller calls
 * Prepare with a URL and ID, then Play, Pause or Stop, or seeks through Position, and polls State
 * and Playback for status.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Norvanor.Player
{
    public abstract class IPlayer : MonoBehaviour
    {
        /// <summary>
        /// Raised with the new width and height when an implementation sees the frame size change;
        /// WDWelratraPlayer raises it from Update.
        /// </summary>
        public UnityAction<int, int> VideoSizeChanged = null;

        public abstract long VideoDuration { get; }
        public abstract long Position { get; set; }
        public abstract long BufferedPosition { get; protected set; }
        public abstract GameObject[] VideoRenderingObjects { set; }
        public abstract PlayerState State { get; }
        public abstract PlaybackState Playback { get; }
        public abstract bool IsTextureReady { get; }
        public abstract string VideoID { get; protected set; }
        public abstract string VideoURL { get; protected set; }
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int Volume { get; set; }
        public abstract string ErrorPlayingVideo { get; }

        public abstract void Play();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Reset();
        public abstract void SetRepeatMode(RepeatMode mode);
        public abstract void SetID(string id);
        public abstract void Prepare(string url, string id, long position_sec = -1, long buffer_sec = -1);
        public abstract BufferReturnCode Buffer(long position_sec, long buffer_sec);
    }
}
