/*
 * Drives one item of a video stream. It binds a clip to its video player, tracks a transition
 * value for where the item sits relative to the view, and fades the overlay controls in response
 * to taps, touches, keys, focus and seeking. Update is the hub: it copies the player position into
 * the clip log model, turns queued fade states into FadeUI calls, and plays or pauses as the item
 * enters or leaves view. Most handlers and timers only set the fade state or restart a timer.
 * StopAllCoroutines keeps a single pending timer alive.
 */
using Framework.EventSystems;
using Framework.UI;
using Welratra.UI;
using System;
using System.Collections;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

[RequireComponent(typeof(UITransitionController))]
public partial class UIStreamItemView : UIView, ITapEventHandler, IActionWithIDEventHandler
{
  private const bool LogVerbose = false;
  [SerializeField]
  private UIToggleAction m_PlayToggleAction;

  [ContextMenu("test")]
  public void Test()
  {
    // Context-menu hook that moves the transition toward Test_Value at Test_Rate.
    Transit(Test_Rate, Test_Value);
  }

  [SerializeField]
  private UIFadeAnim[] m_UIFadeAnimList;

  public float Test_Rate = 0.75f;
  public float Test_Value = 0f;

  public bool CanSwitch
  {
    get
    {
      // True only while the play toggle is the EventSystem's selected object.
      return m_PlayToggleAction.gameObject == EventSystem.current.currentSelectedGameObject;
    }
  }

  [Serializable]
  public class Context : ISerializable
  {
    public Clip clip;
    public long time;
    public float transition = 1f;

    /// <summary>
    /// Stores clip, time and transition under their field names.
    /// </summary>
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("clip", clip, typeof(Clip));
      info.AddValue("time", time, typeof(long));
      info.AddValue("transition", transition, typeof(float));
    }
  }

  [Serializable]
  public class ClipEvent : UnityEvent<Clip> { }
  public ClipEvent OnClipChanged;
  public UnityEvent OnPlayerReady;
  public UnityAction OnEndReached;
  public Action<bool> OnEnabled;

  private ClipLogModel m_ClipLogModel;
  private bool m_VideoEndReached = false;
  /// <summary>
  /// Stays null until Update first compares it, so the first non-idle frame always calls Play.
  /// </summary>
  private bool? m_prev_in_view;
  /// <summary>
  /// Holds the last seen IsCurrentClip value, used to detect the frame on which it changes.
  /// </summary>
  private bool m_is_current_clip;

  private VideoPlayerHandler m_player;
  public bool IsReady { get { return Player.IsReady; } }
  public float TransitValue { get { return Transition.CurrentValue; } }
  /// <summary>
  /// Uses only the negative side of the transition: -1 gives 0, -0.5 gives 0.5, and 0 or any
  /// positive value gives 1.
  /// </summary>
  public float MaskInViewAmount { get { return 1f - Mathf.Abs(Mathf.Clamp(TransitValue, -1f, 0f)); } }
  /// <summary>
  /// Uses only the positive side of the transition: 0 or below gives 1, 0.5 gives 0.5, and 1 gives
  /// 0.
  /// </summary>
  public float PlayerNotBlockedInViewAmount { get { return 1f - Mathf.Clamp(TransitValue, 0f, 1f); } }
  public Clip Clip { get; private set; }

  public void SetDefaultTransitValue(float value)
  {
    // Clamps the value into the -1..1 range that InView tests against.
    SetTransit(value, -1f, 1f, m_UIStreamView.InFocus); // fadeUI == inFocus
  }

  public void SetContext(ISerializable context)
  {
    var typedContext = (Context)context;
    // A new clip id rebinds the player, transition and name. The same id only seeks, so restoring
    // a context for the clip already shown keeps its player and transition.
    if (Clip == null || Clip.id != typedContext.clip.id)
    {
      Clip = typedContext.clip;
      Transition.CurrentValue = typedContext.transition;
      Player.Set(Clip.clip, Clip.id, Clip.player == "youtube", Clip.startTime, Clip.endTime, typedContext.time);
      gameObject.name = Clip.title;

      if (OnClipChanged != null)
        OnClipChanged.Invoke(Clip);

      // The first call creates the model and hands it to every child holder.
      GetClipLogModel().Clip = Clip;
    }
    else
    {
      Player.SetPosition(typedContext.time);
    }
  }

  /// <summary>
  /// Captures the clip, player position and transition so that SetContext can restore this item
  /// later.
  /// </summary>
  public ISerializable GetContext()
  {
    return new Context
    {
      clip = Clip,
      time = Player.CurrentPosition,
      transition = Transition.CurrentValue
    };
  }

  public void Show()
  {
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
    // Resetting to false means that, if the item is in view on the next Update, the mismatch
    // triggers Play(true).
    m_prev_in_view = false;
  }

  public bool PreparePlayer(long position)
  {
    m_VideoEndReached = false;
    // Each PreparePlayer adds one end handler and each ReleasePlayer removes one, so the number of
    // handlers follows the balance of these calls.
    Player.OnEndReached += OnPlayerEndReached;
    return Player.Warmup(Framework.Video.VideoPlayerPool.POOL_ID, position);
  }

  public void ReleasePlayer()
  {
    Player.OnEndReached -= OnPlayerEndReached;
    Player.Release();
  }

  public void SetTransit(float value, float min, float max, bool ui_fade = false)
  {
    Transition.FadeUI = ui_fade;
    // For example, 1.4 clamped to -1..1 becomes 1.
    Transition.CurrentValue = Mathf.Clamp(value, min, max);
  }

  public void Transit(float rate, float value, bool ui_fade = false)
  {
    Transition.FadeUI = ui_fade;
    Transition.Transit(rate, value);
  }

  bool m_ui_controls_visible = true;
  /// <summary>
  /// Compared with the current count each frame to detect when a touch begins and ends.
  /// </summary>
  int m_prev_touch_count;
  int m_prev_tap_frame;

  //--------【Handler 구현】 시작
  public void OnTap(Framework.EventSystems.WDPointerEventData data)
  {
    // Records the tap frame so that OnTouchEnded can skip its fade cycle for the same touch.
    m_prev_tap_frame = Time.frameCount;
    StopAllCoroutines();
    // Passing the current visibility as fadeOut toggles the controls: visible controls fade out
    // and hidden controls fade in.
    FadeUI(m_ui_controls_visible);
    if (ScreenShape.Instance.Current == ScreenShape.Shape.Small)
      return;

    // 불필요한 onTap event를 받지 않도록 하기 위해 체크 필요
    if (data.sender.name == "ui-canvas-welratra-player")
      Play(!Player.IsPlaying);
  }

  public void OnTouchBegin()
  {
    StopAllCoroutines();
    int frame = Time.frameCount;
    // 다른 아이템을 드래그 해서 현재 아이템을 Transit하는 상황을 위해 delay를 준다
    StartCoroutine(WaitAndDo(() => {
      // The fade-in fires exactly three frames later, and it is dropped if any StopAllCoroutines
      // call comes first.
      return Time.frameCount == frame + 3;
    }, () => {
      FadeIn();
    }));
  }

  public void OnTouchEnded()
  {
    // Matches a tap recorded in this frame in the editor, or in the previous frame on device. Such
    // a touch end is skipped because OnTap already toggled the controls.
    if (Application.isEditor && m_prev_tap_frame == Time.frameCount ||
      !Application.isEditor && m_prev_tap_frame + 1 == Time.frameCount)
    {
      return;
    }
    FadeInAndOutUI();
  }

  public void OnActionWithID(string id, WDBaseEventData data)
  {
    if (id == "PLAY_VIDEO")
    {
      Play(true);
    }
    else if (id == "PAUSE_VIDEO")
    {
      Play(false);
    }
  }

  void OnShapeChange(ScreenShape.Shape shape)
  {
    FadeInAndOutUI();
  }
  //--------【Handler 구현】 끝

  protected override void OnViewEnabled()
  {
    ScreenShape.Instance.OnChange += OnShapeChange;

    if (OnEnabled != null)
      OnEnabled(true);
  }

  protected override void OnViewDisabled()
  {
    // ScreenShape.Instance may already be gone when the view is disabled, so unsubscribing is
    // guarded.
    if (ScreenShape.Instance != null)
      ScreenShape.Instance.OnChange -= OnShapeChange;

    if (OnEnabled != null)
      OnEnabled(false);
  }

  public bool InView
  {
    get
    {
      // On Android or Fire TV, only an exact transition of 0 counts as in view. Elsewhere any
      // value other than exactly -1 or 1 counts, so -0.3 is in view.
      return (AndroidTvChecker.IsAndroidOrFireTv() == true) ?
          TransitValue == 0f
          : !(TransitValue == -1f || TransitValue == 1f);
    }
  }

  public bool InViewFocused { get { return TransitValue == 0f && m_UIStreamView.InFocus; } }

  private enum FADESTATE
  {
    NONE,
    FADE_IN,
    FADE_OUT
  }

  private Welratra.UI.UIStreamView m_stream_view;
  // a view first shown while its stream is hidden gets no Awake until the stream shows again
  private Welratra.UI.UIStreamView m_UIStreamView
  {
    get
    {
      if (m_stream_view == null)
        m_stream_view = GetComponentInParent<Welratra.UI.UIStreamView>(true);
      return m_stream_view;
    }
  }
  /// <summary>
  /// Set by handlers and timers, then consumed and reset to NONE by Update, but only while the
  /// stream view has focus.
  /// </summary>
  FADESTATE m_fade_state = FADESTATE.NONE;
  private bool m_prev_video_is_seeking_state;
  /// <summary>
  /// Set whenever the controls fade out; the next non-mouse key press returns selection to the play
  /// toggle.
  /// </summary>
  private bool m_need_to_reset_selected = false;

  private void Awake()
  {
    // Hides the controls at once, without animation, before the first frame.
    FadeUI(true, false);
  }

  public bool IsCurrentClip { get { return m_UIStreamView.CurrentItem.View == this; } }

  public VideoPlayerHandler Player
  {
    get
    {
      if (m_player == null)
        m_player = GetComponent<VideoPlayerHandler>();
      return m_player;
    }
  }

  private UITransitionController m_transition;
  private UITransitionController Transition
  {
    get
    {
      if (m_transition == null)
        m_transition = GetComponent<UITransitionController>();
      return m_transition;
    }
  }

  private ClipLogModel GetClipLogModel()
  {
    if (m_ClipLogModel == null)
    {
      m_ClipLogModel = new ClipLogModel();

      // Includes inactive children, but this runs only when the model is created, so holders added
      // later do not receive the model.
      var clipLogHolders = GetComponentsInChildren<IClipLogModelHolder>(true);
      foreach (var holder in clipLogHolders)
        holder.ClipLogModel = m_ClipLogModel;
    }

    return m_ClipLogModel;
  }


  private void OnPlayerEndReached()
  {
    // MovedToNextClip reads this flag to decide whether a move counts as a skip.
    m_VideoEndReached = true;
    if (OnEndReached != null)
      OnEndReached();
  }

  bool isSeekDown;
  int seekDirection = -1;
  bool isSeekHeld;
  float seekDownTime;

  private void Update()
  {
    GetClipLogModel().PlayTime = Player.CurrentPosition;
    GetClipLogModel().Duration = Player.VideoDuration;

    // Visibility is re-read from the alpha only after the first fade animation has stopped; any
    // alpha above 0 counts as visible. The list needs at least one entry.
    if (UIFadeAnimList[0].enabled == false)
      m_ui_controls_visible = UIFadeAnimList[0].Value != 0f;

    // Without focus, visible controls are hidden instantly, and touch, key and fade-state handling
    // is skipped. Queued fade states wait until focus returns.
    if (m_UIStreamView.InFocus == false)
    {
      if (m_ui_controls_visible == true)
        FadeUI(true, false);
    }
    else
    {
      if (m_is_current_clip != IsCurrentClip)
      {
        // The controls are shown for three seconds on the frame this item becomes current.
        if (IsCurrentClip == true)
          FadeInAndOutUI();
        m_is_current_clip = IsCurrentClip;
      }

      if (AndroidTvChecker.IsAndroidOrFireTv() == true)
      {
        if (Input.GetKeyDown(KeyCode.Escape) == true &&
            m_ui_controls_visible == true)
        {
          FadeOut();

          if (m_UIStreamView.CurrentItem.View == this)
            ResetSelectableToPlayAction();
        }

        // When seeking starts, the controls are shown and kept. When it ends, they are shown and
        // then hidden after the default delay.
        bool is_seeking = m_player.IsSeekingInteractionActive;
        if (m_prev_video_is_seeking_state != is_seeking)
        {
          StopAllCoroutines();

          if (is_seeking == true)
            FadeIn();
          else
            FadeInAndOutUI();

          m_prev_video_is_seeking_state = is_seeking;
        }
      }

      if (Input.anyKeyDown == true && Input.GetMouseButtonDown(0) == false)
      {
        if (m_need_to_reset_selected == true &&
          m_UIStreamView.CurrentItem.View == this)
        {
          ResetSelectableToPlayAction();
        }

        // Escape is excluded so that, on TV, the fade-out queued above is not overwritten by a
        // fade-in.
        if (Input.GetKeyDown(KeyCode.Escape) == false &&
          IsCurrentClip == true)
          FadeInAndOutUI();
      }

      if (IsCurrentClip == true)
      {
        // mouse test용
        int touch_count = Application.isEditor ?
          ((Input.GetMouseButtonDown(0) == true || Input.GetMouseButton(0) == true) ? 1 : 0)
          : Input.touchCount;

        // Only changes in the count matter. Reaching exactly one touch counts as a begin, and any
        // other change, such as dropping to 0 or rising to 2, counts as an end.
        if (m_prev_touch_count != touch_count)
        {
          if (touch_count == 1)
          {
            OnTouchBegin();
          }
          else
          {
            OnTouchEnded();
          }

          m_prev_touch_count = touch_count;
        }
      }

      // Only the last request made this frame is applied, and it is applied with animation.
      switch (m_fade_state)
      {
        case FADESTATE.FADE_IN:
          FadeUI(false);
          break;

        case FADESTATE.FADE_OUT:
          FadeUI(true);
          break;
      }

      m_fade_state = FADESTATE.NONE;
    }

    // When the player is idle, view-driven play and key seeking are skipped.
    if (Player.IsIdle == true)
      return;

    if (m_prev_in_view.HasValue == false || m_prev_in_view.Value != InView)
    {
      Play(InView);
      m_prev_in_view = InView;
    }

    if (InViewFocused == true)
    {
      // keyboard play & pause test
      if (Input.GetKeyDown(KeyCode.P))
        Play(Player.IsSeekingInteractionActive || !Player.IsPlaying);
      else if (Input.GetKeyDown(KeyCode.F) == true)
      {
        if (isSeekDown == false)
        {
          isSeekDown = true;
          seekDownTime = Time.time;

          seekDirection = 1;
          // F jumps forward and R jumps back by 10000 position units once per press. isSeekDown
          // blocks repeats until the key is released.
          Player.StartSeek(Player.CurrentPosition + 10000);
          LogEvent("jumpForward");
        }
      }
      else if (Input.GetKeyUp(KeyCode.F) == true)
      {
        isSeekDown = false;
        isSeekHeld = false;
        Player.EndSeek();
      }
      else if (Input.GetKeyDown(KeyCode.R) == true)
      {
        if (isSeekDown == false)
        {
          isSeekDown = true;
          seekDirection = -1;
          seekDownTime = Time.time;
          Player.StartSeek(Player.CurrentPosition - 10000);
          LogEvent("jumpBackward");
        }
      }
      else if (Input.GetKeyUp(KeyCode.R) == true)
      {
        isSeekDown = false;
        isSeekHeld = false;
        Player.EndSeek();
      }
    }
    else
    {
      isSeekDown = false;
      isSeekHeld = false;
    }

    // After a key is held for more than 0.5 s, the seek target moves 60000 units per second in the
    // pressed direction. For example, at 60 fps that is about 1000 units per frame.
    isSeekHeld = isSeekDown && Time.time - seekDownTime > 0.5f;
    if (isSeekHeld == true)
    {
      Player.StartSeek(Player.SeekPosition + seekDirection * (long)(60000 * Time.deltaTime));
    }
  }

  public void MovedToNextClip(bool remote)
  {
    // After the video has reached its end, a move is neither logged as a skip nor passed to the
    // player.
    if (!m_VideoEndReached)
    {
      LogEvent("skip");
      Player.MovedToNextClip(remote);
    }
  }

  public void MovedToPreviousClip(bool remote)
  {
    LogEvent("skipBack");
    Player.MovedToPreviousClip(remote);
  }

  public void LogEvent(string eventString, System.Collections.Generic.IDictionary<string, string> payload = null, bool sendNow = false)
  {
    GetClipLogModel().LogEvent(eventString, payload, null, null, sendNow);
  }

  public void Play(bool state = true)
  {
    if (state == true)
    {
      // An event is logged only when the player call returns true. The screen stays awake while
      // playing, and pausing restores the system sleep setting only for the focused in-view item.
      if (Player.Play())
        LogEvent("play");

      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    else
    {
      if (Player.Pause())
        LogEvent("pause");

      if (InViewFocused)
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    // The toggle follows the requested state even when the player call returned false.
    UpdatePlayPauseUI(state);
  }

  public void Stop()
  {
    Player.Stop();
  }

  void WaitAndFireWhenPlayerIsReady()
  {
    // Stopping all coroutines also cancels any pending fade timer or touch fade.
    StopAllCoroutines();
    StartCoroutine(WaitAndDo(() => {
      return Player.IsReady;
    }, () => {
      if (OnPlayerReady != null)
        OnPlayerReady.Invoke();
    }));
  }

  void UpdatePlayPauseUI(bool play)
  {
    m_PlayToggleAction.Set(play, false);
  }

  void ResetSelectableToPlayAction()
  {
    if (!IsCurrentClip)
    {
      return;
    }
    
    m_need_to_reset_selected = false;
    EventSystem.current.SetSelectedGameObject(m_PlayToggleAction.gameObject);
  }

  void FadeIn()
  {
    m_fade_state = FADESTATE.FADE_IN;
  }

  void FadeOut()
  {
    m_fade_state = FADESTATE.FADE_OUT;
  }

  /// <summary>
  /// With the default, this shows the controls now and queues a fade-out 3 seconds later; each new
  /// call restarts that timer.
  /// </summary>
  void FadeInAndOutUI(float sec = 3)
  {
    FadeIn();
    FadeOutAfter(sec);
  }

  private void FadeOutAfter(float sec)
  {
    // Only the latest timer survives, because every coroutine on this component is stopped first.
    StopAllCoroutines();
    StartCoroutine(WaitAndDo(sec, () =>
    {
      m_fade_state = FADESTATE.FADE_OUT;
      ResetSelectableToPlayAction();
    }));
  }

  void FadeUI(bool fadeOut, bool animate = true)
  {
    // An animated request that matches the current visibility is ignored. Non-animated calls
    // always apply, which lets Awake and the unfocused branch force the controls hidden.
    if (animate == true && m_ui_controls_visible == !fadeOut)
      return;

    m_ui_controls_visible = !fadeOut;

    if (fadeOut == true)
      m_need_to_reset_selected = true;

    foreach (var ui in UIFadeAnimList)
    {
      if (animate == true)
        ui.DoFadeAnim(fadeOut);
      else
      {
        ui.Value = fadeOut ? 0 : 1;
      }
    }

    // Only the current item notifies ancestors that implement IStreamItemFadeEvent.
    if (IsCurrentClip == true)
      ExecuteEvents.ExecuteHierarchy<IStreamItemFadeEvent>(gameObject, null, (x, y) => x.OnStreamItemFade(fadeOut, animate));
  }

  IEnumerator WaitAndDo(float sec, Action callback)
  {
    // If StopAllCoroutines runs before the delay ends, the callback never runs.
    yield return new WaitForSeconds(sec);
    if (callback != null)
      callback();
  }

  public UIFadeAnim[] UIFadeAnimList { get { return m_UIFadeAnimList; } }
}
