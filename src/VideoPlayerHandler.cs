/*
 * Drives one pooled video player for a stream item. Set stores the URL, the clip id and a starting
 * position. Warmup takes a player from a VideoPlayerPool and prepares the media, resolving YouTube
 * links first in a coroutine. Play only marks a pending play, which Update carries out once the
 * player is ready, and Pause, Stop and Release wind things down and return the player. Each frame,
 * Update polls the player for playback and state changes, seek progress, duration caching and the
 * end of the clip. The saved position, the restored flag and a static per-clip duration cache tie
 * Update, Restore and the seek methods together. Clip lifecycle events are sent through
 * ClipLogModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Framework.Controllers.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Norvanor.Player;
using Norvanor.UI;
using Framework.Global;
using Framework.Pool;
using Framework.Video;
using UMP;
using UMP.Services;
using UMP.Services.Youtube;
using Debug = UnityEngine.Debug;

/// <summary>
/// A concrete UnityEvent type carrying a PlayerState, raised from Update whenever the player's
/// state changes.
/// </summary>
public class PlayerStateEvent : UnityEvent<PlayerState>
{
    
}


public class VideoPlayerHandler : MonoBehaviour, IPoolHandle, IClipLogModelHolder
{
    [Header("Parameters")]

    [SerializeField]
    private RawImage _image = default;

    [SerializeField]
    private UIThumbimage _thumbImage = default;

    [SerializeField]
    private Material _material = default;

    public PlayerStateEvent OnStateChange;
    public UnityAction OnEndReached;
    

    private const bool LogVerbose = false;

    private VideoServices _videoServices;
    private Coroutine m_IdleTimer;
    private Coroutine m_YoutubeLookup;

    private bool _isParsing;
    private bool _hasURL;
    private bool _youtubeParseError;
    
    /// <summary>
    /// Set by Play and cleared once Update actually starts the player; Pause, OnReset and Release
    /// also clear it. If a play is pending when the YouTube lookup has failed, Update reports the
    /// end of the clip.
    /// </summary>
    private bool _playCallDirty;
    private bool _isYoutubeVideo;
    private bool _aspectRatioCoroutineRunning;
    

    /// <summary>
    /// Time and target of the last seek sent to the player. Drag updates reach the player at most
    /// about every 0.5 s, and only when the target has moved by more than 1000 ms.
    /// </summary>
    private float _lastSeekUpdateTime;
    private long _lastSeekPos;
    
    
    //In Seconds
    private const float SEEK_UPDATE_INTERVAL = 0.5f;
    
    //In Milliseconds
    private const long SEEK_UPDATE_DISTANE_THRESHOLD = 1000;

    /// <summary>
    /// True once Restore has acted on m_prev_position, which is the position to resume from.
    /// SetPosition and Warmup clear it, so the next state change or play seeks again.
    /// </summary>
    private bool restored;
    //State
    private long m_prev_position;
    private long m_buffered_position;
    private long m_current_position;
    private long m_seek_position;
    private string m_url;
    private string m_YoutubeUrl;
    private string m_clipID;
    private long m_startTime;
    private long m_endTime;
    /// <summary>
    /// A value of -1 means no pooled player is held. IsAllocated tests this, and Pause, Stop and
    /// Release return early on it.
    /// </summary>
    private int m_player_id = -1;
    private float m_volume = 100.0f;
    /// <summary>
    /// Overwritten just before each end report, so each clipEnd event carries the reason from the
    /// most recent call.
    /// </summary>
    private string m_ClipEndReason = "unknown";
    private PlayerState m_player_state;
    private PlaybackState m_player_playback_state;
    private Texture2D m_last_frame;

    private static Dictionary<string, string> _cachedVideoPaths = new Dictionary<string, string>();
    /// <summary>
    /// Shared by every handler and keyed by clip id. Only the first duration seen in the Ready
    /// state is kept, and Restore uses it to recognise clips that were nearly finished.
    /// </summary>
    private static Dictionary<string, long> _cachedVideoDurations = new Dictionary<string, long>();

    private IPlayer m_player;

    /// <summary>
    /// Cleared in Warmup when a new clip is bound, so clipStart is logged once for each binding.
    /// </summary>
    private bool m_HasSentClipStart;
    private long m_SegmentStart;
    private int m_TotalPlaySegments;
    private long m_TotalSegmentDuration;

    public bool IsAllocated
    {
        get { return m_player_id != -1; }
    }

    /// <summary>
    /// Short-circuits on IsAllocated, so m_player is not read after Release. For YouTube clips,
    /// _hasURL stays false until the lookup finishes, which holds back a pending play.
    /// </summary>
    public bool IsReady
    {
        get { return IsAllocated && (m_player.State == PlayerState.Ready && _hasURL); }
    }

    public bool IsIdle
    {
        get { return IsAllocated && (m_player.State == PlayerState.Idle && _hasURL); }
    }

    public bool IsPlaying
    {
        get { return IsAllocated && (IsReady && m_player.Playback == PlaybackState.Playing); }
    }

    /// <summary>
    /// IsSeekingInteractionActive is true between StartSeek and EndSeek. IsSeeking is true from a
    /// sent seek until the current position comes within 1000 ms of the target.
    /// </summary>
    public bool IsSeekingInteractionActive { get; private set; } = false;
    public bool IsSeeking { get; protected set; } = false;

    // ACCESSORS //

    public PlayerState State
    {
        get { return m_player_state; }
    }

    /// <summary>
    /// Width and Height read straight from the player, so a player must be held;
    /// FixAspectRatioAfterAFrame waits for one before using them.
    /// </summary>
    public int Width
    {
        get { return m_player.Width;}
    }

    public int Height
    {
        get { return m_player.Height;}
    }

    /// <summary>
    /// Returns -1 when no player is held.
    /// </summary>
    public long VideoDuration
    {
        get { return m_player == null ? -1 : m_player.VideoDuration; }
    }

    public long BufferedPosition
    {
        get { return m_buffered_position; }
    }

    public long CurrentPosition
    {
        get { return m_current_position; }
    }

    public long SeekPosition
    {
        get { return m_seek_position; }
    }

    public string Url
    {
        get { return m_url; }
    }

    /// <summary>
    /// The value is kept even when no player is allocated. The int cast truncates, so 50.7 becomes
    /// 50, and Warmup resets the volume to 100.
    /// </summary>
    public float Volume
    {
        get { return m_volume; }
        set
        {
            m_volume = value;
            if (IsAllocated)
            {
                m_player.Volume = (int) m_volume;
            }
        }
    }
    /// <summary>
    /// Asks the VIDEO_PLAYERS pool which item this handler owns instead of returning m_player_id.
    /// </summary>
    public int PlayerID
    {
        get
        {
            return PoolLookUp.GetPool<VideoPlayerPool>("VIDEO_PLAYERS").GetItemIdWithOwner(this);
        }
    }

    /// <summary>
    /// Assigned by the owner. Restore calls it without a null check, while the logging helpers skip
    /// the call when it is null.
    /// </summary>
    public ClipLogModel ClipLogModel { get; set; }
    /// <summary>
    /// Called from Stop. It resets the player, drops a pending play and lets FixAspectRatio start
    /// again.
    /// </summary>
    public void OnReset()
    {
        m_player.Reset();
        _playCallDirty = false;
        _aspectRatioCoroutineRunning = false;
    }

   
    private void OnEnable()
    {
        
    }

    /// <summary>
    /// A coroutine that is cut short by deactivation never reaches its own reset, so the flag is
    /// cleared here to allow a later FixAspectRatio to run.
    /// </summary>
    private void OnDisable()
    {
        _aspectRatioCoroutineRunning = false;
    }


    // Lifecycle //
    private void Awake()
    {
        // OnStateChange is created here, so subscriptions must come after Awake. The material is
        // cloned so that texture changes affect only this instance.
        OnStateChange = new PlayerStateEvent();
        if (_material != null)
        {
            _image.material = UnityEngine.Object.Instantiate(_material);
        }

        _videoServices = new VideoServices(UniversalMonoBehaviour.Instance);
    }

    private void Update()
    {
        if (m_player == null)
        {
            return;
        }

        // Logs clipPlay on every transition into Playing, for example after a pause and resume,
        // and not just the first.
        if (m_player_playback_state != m_player.Playback)
        {
            m_player_playback_state = m_player.Playback;
            if (m_player_playback_state == PlaybackState.Playing)
            {
                ReportPlay("play ");
            }
        }
        
        SeekUpdate();

        // A requested play is carried out only once the player is Ready with a URL. Starting
        // playback, restoring the position, setting the render target and fading the thumbnail
        // happen together, and then the request is cleared.
        if (!IsPlaying && _playCallDirty && IsReady)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            
            m_player.Play();
            Restore();
            m_player.VideoRenderingObjects = new GameObject[] {_image.gameObject};
            StartCoroutine(FadeOutThumbnail());
            sw.Stop();
            _playCallDirty = false;
        }

        CacheDuration();

        // Until the texture is ready, the current position keeps the value set by SetPosition or
        // Warmup.
        if (m_player.IsTextureReady)
        {
            m_current_position = m_player.Position;
        }

        // Any state change other than a qualifying Ended goes to Restore, which does nothing once
        // the position has been restored or when there is no saved position.
        if (m_player_state != m_player.State)
        {
            m_player_state = m_player.State;
            OnStateChange?.Invoke(m_player_state);
            // restored = true -> set during Restore(). 
            // If media is ended before restoration of position, end reached might be false
            if (m_player.State == PlayerState.Ended && (restored || m_prev_position == 0))
            {
                EndReached();
            }
            else
            {
                Restore();
            }
        }

        if (_playCallDirty && _youtubeParseError)
        {
            EndReached();
        }
    }

    /// <summary>
    /// For example, with a seek target of 30000 and a current position of 29500, the gap of 500 is
    /// under 1000, so IsSeeking turns off. The interval test is based on the time of the last seek
    /// actually sent.
    /// </summary>
    private void SeekUpdate()
    {
        m_buffered_position = m_player.BufferedPosition;
        
        if (IsSeeking  && Mathf.Abs(m_seek_position - m_current_position) < SEEK_UPDATE_DISTANE_THRESHOLD)
        {
            IsSeeking = false;
        }
        
        if (IsSeekingInteractionActive && Time.time - _lastSeekUpdateTime > SEEK_UPDATE_INTERVAL)
        {
            DoSeek();
        }
    }


    /// <summary>
    /// For example, with a last sent position of 10000, a target of 10800 differs by 800 and is not
    /// sent, while 11200 differs by 1200 and is sent. The timestamp changes only when a seek is
    /// sent.
    /// </summary>
    private void DoSeek()
    {
        //convert play the video if its value is different
        if (Math.Abs(m_seek_position - _lastSeekPos) > SEEK_UPDATE_DISTANE_THRESHOLD)
        {
            _lastSeekUpdateTime = Time.time;
            _lastSeekPos = m_seek_position;
            m_player.Position = m_seek_position;
            IsSeeking = true;
        }
    }

    /// <summary>
    /// Requires m_clipID from Set, because Dictionary keys cannot be null.
    /// </summary>
    private void CacheDuration()
    {
        if (m_player?.State == PlayerState.Ready)
        {
            if(_cachedVideoDurations.ContainsKey(m_clipID) == false)
                _cachedVideoDurations[m_clipID] = VideoDuration;
        }
    }

    private IEnumerator IdleTimer()
    {
        yield return new WaitForSeconds(4.0f);



        //perhaps user will never play the video
        if (m_player_state == PlayerState.Idle)
        {
            EndReached();
        }
    }
    
    // Public members //
    public static string ReadableTime(long milliseconds)
    {
        // Lists only the non-zero units, so 3723004 gives "1h 2m 3s 4ms". An input of 0 or any
        // negative value gives an empty string.
        List<string> parts = new List<string>();
        Action<int, string> append = (val, unit) =>
        {
            if (val > 0)
            {
                parts.Add(val + unit);
            }
        };

        TimeSpan t = TimeSpan.FromMilliseconds(milliseconds);

        append(t.Days, "d");
        append(t.Hours, "h");
        append(t.Minutes, "m");
        append(t.Seconds, "s");
        append(t.Milliseconds, "ms");

        return string.Join(" ", parts);
    }

    /// <summary>
    /// For YouTube clips, m_YoutubeUrl keeps the original link and _hasURL stays false until the
    /// lookup resolves it. The thumbnail needs a UIStreamItemView on the same GameObject. A seek of
    /// -1 keeps the previously saved position.
    /// </summary>
    public void Set(string url, string clipID, bool isYoutubeVideo, long startTime, long endTime, long seek = -1)
    {
        m_url = url;
        m_clipID = clipID;
        _isYoutubeVideo = isYoutubeVideo;
        m_YoutubeUrl = _isYoutubeVideo ? m_url : "";
        _hasURL = !_isYoutubeVideo;
        m_startTime = startTime;
        m_endTime = endTime;
        var streamItemView = GetComponent<UIStreamItemView>();
        _thumbImage.Set(streamItemView.Clip);

        SetPosition(seek);
    }

    /// <summary>
    /// sets position. Will be used by the web socket to set the remote player position
    /// </summary>
    /// <param name="seek"></param>
    public void SetPosition(long seek = -1)
    {
        // A seek of -1 keeps the saved position. Either way the current position jumps to it and
        // restoration is armed again.
        m_prev_position = seek != -1 ? seek : m_prev_position;
        m_current_position = m_prev_position;
        restored = false;
        UnityEngine.Debug.Log($"VideoPlayerHandler: position set: {m_current_position} clipid: {m_clipID}");
    }

    /// <summary>
    /// prepares the media. Turns idle to ready
    /// </summary>
    /// <param name="pool_id">pool to take the player from</param>
    /// <param name="position">position to restore</param>
    /// <returns></returns>
    public bool Warmup(string pool_id, long position)
    {
        // The pool returns an id and a player, and an id of -1 means none are free.
        Tuple<int, IPlayer> tuple = PoolLookUp.GetPool<VideoPlayerPool>(pool_id).GetWithClip(this, m_clipID);
        int poolId = tuple.Item1;
        if (poolId == -1)
        {
            Debug.LogError($"VideoPlayerHandler:  pool items exhausted. Cannot prepare {gameObject.name}, {m_url}, clipid: {m_clipID}");
            return false;
        }

        IPlayer player = tuple.Item2;

        m_player_id = poolId;
        m_prev_position = position;
        restored = false;

        // If the same player already holds this clip, only the saved position and the restored
        // flag change, and the media is not prepared again.
        if (m_player == player && m_player.VideoID == m_clipID)
        {
            return true;
        }

        m_HasSentClipStart = false;
        m_player = player;
        m_player.SetID(m_clipID);
        m_current_position = 0;
        m_player.VideoRenderingObjects = null;
        _youtubeParseError = false;
        // YouTube clips are prepared only after the lookup has resolved a stream URL. Other clips
        // are prepared right away with the saved position.
        if (_isYoutubeVideo)
        {
            //wait until data is parsed     
            _hasURL = false;
            // This coroutine runs on UniversalMonoBehaviour, so StopAllCoroutines here does not
            // end it; Stop ends it through m_YoutubeLookup.
            m_YoutubeLookup = UniversalMonoBehaviour.Instance.StartCoroutine(GetYoutubeURL(m_url, m_clipID));
        }
        else
        {
            PrepareWithPosition();
            _hasURL = true;
        }

        m_player.gameObject.name = "pool-item-" + m_player.VideoID;


        Volume = 100.0f;

        return true;
    }

    void PauseAfterTime()
    {
        if (!IsPlaying)
        {
            m_player.Pause();
        }
    }

    /// <summary>
    /// A link that VideoServices rejects is used as it is. Otherwise it is replaced by the stream
    /// URL found, after decryption for YouTube videos. A failure at any step sets
    /// _youtubeParseError and leaves _hasURL false.
    /// </summary>
    IEnumerator GetYoutubeURL(string path, string clipID)
    {
        // Check that url is a correct, service URL
        if (_videoServices.ValidUrl(path))
        {
            Video serviceVideo = null;
            _isParsing = true;

            // Get videos streams
            yield return _videoServices.GetVideos(path, clipID, videos =>
            {
                _isParsing = false;
                serviceVideo = VideoServices.FindVideo(videos, int.MaxValue, int.MaxValue);
            }, error =>
            {
                _isParsing = false;
                Debug.LogError($"[VideoPlayerHandler.GetVideos] {error}");
            });

            if (serviceVideo == null)
            {
                Debug.LogError("[VideoPlayerHandler.VideoPathPreparing] Can't get service video information");
                _youtubeParseError = true;
                yield break;
            }

            // Decryption for Youtube links
            if (serviceVideo is YoutubeVideo)
            {
                bool decryptError = false;
                yield return (serviceVideo as YoutubeVideo).Decrypt(UMPSettings.Instance.YoutubeDecryptFunction, error =>
                {
                    Debug.LogError($"[VideoPlayerHandler.Decrypt] {error}");
                    decryptError = true;
                });

                if (decryptError)
                {
                    _youtubeParseError = true;
                    yield break;
                }
            }

            path = serviceVideo.Url;
        }

        yield return null;

        Debug.Log($"VideoPlayerHandler: youtube video with path {path} allocated? {IsAllocated}");
        _hasURL = true;
        m_url = path;

        // Prepares only while a player is still held. Otherwise only the resolved URL is stored.
        if (IsAllocated)
        {
            PrepareWithPosition();
        }
    }

    /// <summary>
    /// Returns true only when nothing was playing or pending. It logs clipStart once per binding
    /// and starts aspect fixing even before the player is ready.
    /// </summary>
    public bool Play()
    {
        bool res = !(IsPlaying || _playCallDirty);

        _playCallDirty = true;
        ReportStart();
        FixAspectRatio();
        return res;
    }

    /// <summary>
    /// Returns whether something was playing or pending. The pending request is also dropped, so
    /// Update will not start playback afterwards.
    /// </summary>
    public bool Pause()
    {
        if (!IsAllocated)
        {
            return false;
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();
        bool res = IsPlaying || _playCallDirty;

        m_player.Pause();
        _playCallDirty = false;

        sw.Stop();
        return res;
    }

    public void Stop()
    {
        if (!IsAllocated)
        {
            return;
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Ends the thumbnail fade and the aspect coroutine on this object. The YouTube lookup runs
        // elsewhere, so it is stopped separately.
        StopAllCoroutines();
        if (m_YoutubeLookup != null)
        {
            UniversalMonoBehaviour.Instance.StopCoroutine(m_YoutubeLookup);
        }

        m_seek_position = 0;
        _lastSeekUpdateTime = 0;
        _lastSeekPos = 0;
        IsSeekingInteractionActive = false;
        IsSeeking = false;

        ShowThumbnail();
        OnReset();


        sw.Stop();
    }

    /// <summary>
    /// Stops first, then returns the player to the VIDEO_PLAYERS pool and clears every reference,
    /// so IsAllocated becomes false.
    /// </summary>
    public void Release()
    {
        if (!IsAllocated)
        {
            return;
        }

        Stopwatch sw = new Stopwatch();
        sw.Start();

        Stop();
        // The "-" prefix means the player's VideoID no longer equals this clip id once it is back
        // in the pool.
        m_player.SetID("-" + m_clipID);
        PoolLookUp.GetPool<VideoPlayerPool>("VIDEO_PLAYERS").Release(m_player_id);

        m_player_id = -1;
        _playCallDirty = false;

        m_player = null;


        sw.Stop();
    }

    /// <summary>
    /// Clamps the target to the range from 0 to the duration, so with a 60000 ms clip a value of
    /// 75000 becomes 60000. SeekUpdate then sends it at most every 0.5 s.
    /// </summary>
    public void StartSeek(long value)
    {
        m_seek_position = Mathf.Clamp((int) value, 0, (int) VideoDuration);
        IsSeekingInteractionActive = true;
    }

    public void EndSeek()
    {
        // Sends the final target immediately, skipping the 0.5 s wait but still applying the 1000
        // ms distance rule.
        DoSeek();
        IsSeekingInteractionActive = false;
    }

    /// <summary>
    /// The reason becomes clipLoadError only when a non-empty error is given; otherwise it is
    /// ended. clipEnd is logged before OnEndReached listeners run.
    /// </summary>
    private void EndReached(string error = null)
    {
        UnityEngine.Debug.Log($"End reached {m_player.Position} Restored : {restored}");

        m_ClipEndReason = !string.IsNullOrEmpty(error) ? "clipLoadError" : "ended";
        ReportEnd();
        OnEndReached?.Invoke();
    }

    private IEnumerator FadeOutThumbnail()
    {
        // Acts as a one-time check: if the thumbnail is already hidden, there is nothing to fade.
        while (_thumbImage.gameObject.activeSelf == false)
        {
            yield break;
        }

        while (!m_player.IsTextureReady)
        {
            yield return new WaitForEndOfFrame();
        }

        // Alpha falls linearly from 1 to 0 over 0.75 s, so at 0.375 s it is 0.5. The thumbnail is
        // then deactivated.
        float duration = 0.75f;
        float elapsed = 0.0f;
        Color color = _thumbImage.GetRawImage().color;
        while (elapsed < duration)
        {
            color.a = Mathf.Lerp(1.0f, 0.0f, elapsed / duration);
            _thumbImage.GetRawImage().color = color;
            elapsed += Time.deltaTime;
            yield return null;
        }

        _thumbImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores full opacity and clears the video texture, so a stale frame is not shown under the
    /// thumbnail.
    /// </summary>
    private void ShowThumbnail()
    {
        _thumbImage.gameObject.SetActive(true);
        Color color = _thumbImage.GetRawImage().color;
        color.a = 1.0f;
        _thumbImage.GetRawImage().color = color;
        _image.texture = null;
    }

    /// <summary>
    /// Runs once per saved position. With a saved position of 8000, under 10 s, it logs clipRestart
    /// and does not seek. With a cached duration of 120000 and a saved position of 115000, within
    /// 10 s of the end, it seeks to 0. With a saved position of 45000 and a current position of
    /// 44500, under 1500 apart, it does nothing. Any other saved position is sought to.
    /// </summary>
    private void Restore()
    {
        if (restored || m_prev_position == 0)
        {
            return;
        }

        restored = true;
        // A player that has already ended must play again before a seek can take effect.
        if( m_player.State == PlayerState.Ended )
        {
            m_player.Play();
        }

        long duration = -1;
        if (_cachedVideoDurations.ContainsKey(m_clipID))
        {
            duration = _cachedVideoDurations[m_clipID];
        }

        // if seek position is less than 10 seconds, log restart event
        if (m_prev_position < 10000)
        {
            ClipLogModel.LogEvent("clipRestart");
            return;
        }
        // clip is fully finished
        else if (duration != -1 && Mathf.Abs(duration - m_prev_position) < 10000f)
        {
            m_prev_position = 0;
        }
        //if seek is reminiscent of a skip/externalskip or if the clip is just starting, don't
        else if (Mathf.Abs(m_current_position - m_prev_position) < 1500)
        {
            return;
        }

        m_player.Position = m_prev_position;
    }

    /// <summary>
    /// The saved position is passed only when it is above 0; otherwise -1 is passed.
    /// </summary>
    private void PrepareWithPosition()
    {
        m_player.Prepare(m_url, m_clipID, m_prev_position > 0 ? m_prev_position : -1, -1);
    }

    private IEnumerator WaitAndDo(Func<bool> predicate, Action callback)
    {
        yield return new WaitUntil(predicate);
        callback?.Invoke();
    }

    private IEnumerator WaitAndDo(float sec, Action callback)
    {
        yield return new WaitForSeconds(sec);
        callback?.Invoke();
    }

    /// <summary>
    /// After a player exists, the aspect ratio is reapplied at the end of 31 frames: the first pass
    /// runs and then 30 more while the counter goes from 30 down to 1. Frames that report no size
    /// yet are skipped.
    /// </summary>
    IEnumerator FixAspectRatioAfterAFrame()
    {
        while (m_player == null)
        {
            yield return null;
        }
        
        _aspectRatioCoroutineRunning = true;
        int cntr = 30;
        do
        {
            yield return new WaitForEndOfFrame();
            if (Width > 0 && Height > 0)
            {
                UIUtils.FixAspectRatio(_image.rectTransform, Width, Height);
            }
        } while (cntr-- > 0);

        _aspectRatioCoroutineRunning = false;
    }
    
    /// <summary>
    /// The flag stops overlapping runs once a coroutine has found a player.
    /// </summary>
    void FixAspectRatio()
    {
        if (_aspectRatioCoroutineRunning == false)
        {
            StartCoroutine(FixAspectRatioAfterAFrame());
        }
    }

    /// <summary>
    /// Going to the background while playing logs clipEnd with the reason background.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(pause && IsPlaying)
        {
            m_ClipEndReason = "background";
            ReportEnd();
        }
    }


    /// <summary>
    /// Remote moves are logged as externalSkip or externalSkipBack, and local moves as skip or
    /// skipBack.
    /// </summary>
    public void MovedToNextClip(bool remote)
    {
        m_ClipEndReason = remote ? "externalSkip" : "skip";
        ReportEnd();
    }

    public void MovedToPreviousClip(bool remote)
    {
        m_ClipEndReason = remote ? "externalSkipBack" : "skipBack";
        ReportEnd();
    }


    #region Logs

    /// <summary>
    /// Blocked until Warmup binds a different clip.
    /// </summary>
    private void ReportStart()
    {
        if (m_HasSentClipStart)
        {
            return;
        }
        
        m_HasSentClipStart = true;
        LogVideoEvent("clipStart");
    }

    private void ReportPlay(string playEvent)
    {
        LogVideoEvent("clipPlay", new Dictionary<string, string>{
            {"detail", playEvent}
        });
    }

    private void ReportPlaySegment()
    {
        
    }

    /// <summary>
    /// The payload carries the end reason and the segment count. percent_watched is added only when
    /// the player's duration is not 0.
    /// </summary>
    private void ReportEnd()
    {
        var payload = new Dictionary<string, string> {
            {"detail", m_ClipEndReason },
            { "total_play_segments", m_TotalPlaySegments.ToString() }
        };

        if (m_player?.VideoDuration != 0)
        {
            payload.Add("percent_watched", (m_TotalSegmentDuration / m_player?.VideoDuration).ToString());
        }

        LogVideoEvent("clipEnd", payload);
    }

    /// <summary>
    /// Every event is sent immediately, and nothing is logged when ClipLogModel is null.
    /// </summary>
    private void LogVideoEvent(string eventString, IDictionary<string, string> payload = null, long? time = null, long? duration = null)
    {
        ClipLogModel?.LogEvent(eventString, payload, time, duration: duration, sendNow: true);
    }
    
    #endregion
}
