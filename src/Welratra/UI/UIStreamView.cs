/*
 * Drives a horizontally swipeable stream of clip views, one UIStreamItemHandle per clip in
 * m_item_handlers, with m_current_item as the settled item. Session changes subscribe to the
 * stream's clip-ready, play-clip and branch events. OnPopulate appends handles and, on the first
 * batch, prepares views and videos around the saved playlist index. Drags shift the transit values
 * of the current item and its two neighbours. End of drag, flicks, buttons and end of playback all
 * go through SwitchItem, which tweens items toward -1, 0 or 1, moves the index and preloads in the
 * direction of travel once the move settles. m_transistion_in_progress blocks overlapping switches
 * until the target item's transit reaches 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Framework;
using Framework.EventSystems;
using Framework.Pool;
using Framework.UI;
using Framework.Video;
using Newtonsoft.Json.Linq;
using Welratra.Model;
using Welratra.Model.Stream;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Welratra.UI
{
    public class UIStreamView : UIView,
		IBeginDragHandler,
		IDragHandler,
		IEndDragHandler,
		IFlickEventHandler,
		IUniversalControl
	{
        /// <summary>
        /// Number of views kept prepared after and before the current item; PrepareView and
        /// ReleaseViewsOutsideRange both use this window.
        /// </summary>
        public int LoadViewAhead = 1;
        public int LoadViewBehind = 1;
        /// <summary>
        /// Replaced in Awake by the size of the VIDEO_PLAYERS pool, so the preload window matches
        /// the number of available players.
        /// </summary>
        public int PreloadVideo = 2;

        public float SwitchTimeOutSec = 0.5f;
        /// <summary>
        /// Passed as the rate to every tween started by ApplyTransition.
        /// </summary>
        public float RateOfFlickTransition = 1f;

        // = fixed, < start, > mid, > end
        public float DragSwitchVisibilityThreshold = 0.5f;

        public bool Test_Filter = false;
        public string[] Test_Include;
        public int Test_Limit_Player_Count = -1;
        /// <summary>
        /// Pixel drag amount fed to OnFingerDrag by the TestDrag context-menu command.
        /// </summary>
        public float Test_Drag;

        private const bool LogVerbose = false;

		private int m_current_item = -1;// index in list
        /// <summary>
        /// Reset sets this to -1, so the first handle created gets Index 0. It keeps counting
        /// across appended batches, so each handle's Index matches its position in m_item_handlers
        /// until the next Reset.
        /// </summary>
        private int m_view_index_counter = -1;// incrementing ids
		private bool m_transistion_in_progress = false;
		private string m_branch_id = null;
        private bool m_Focus = false;
        /// <summary>
        /// Sign of the last direction passed to PreloadInDirection; OnFingerDrag uses it to spot a
        /// reversal, and OnPopulate reuses it for appended batches.
        /// </summary>
        private int m_last_preload_direction = 1;//FWD

		private List<UIStreamItemHandle> m_item_handlers = new List<UIStreamItemHandle>();

        [ContextMenu("TestDrag")]
        public void TestDrag()
        {
            OnFingerDrag(Test_Drag);
        }

        public int CurrentItemIndex { get { return m_current_item; } }
		public bool InFocus { get { return m_Focus; } }

		/// <summary>
		/// Fetches the item pool that SortViewOrderByIndex walks; it is called from both Awake and
		/// Start.
		/// </summary>
		public void Initialise(System.Runtime.Serialization.ISerializable context = null)
		{
            m_pool = PoolLookUp.GetPool<UIStreamItemPool>("ui-stream-item");
        }

        public void DeInitialise()
        {
            m_pool.Reset();
        }

        /// <summary>
        /// Waits until the current item has a view, then makes that view the selected control. A
        /// wait still pending from an earlier focus change is stopped first, so only one wait runs
        /// at a time.
        /// </summary>
        protected override void OnCameIntoFocus()
        {
            if (m_wait_for_init != null)
            {
                StopCoroutine(m_wait_for_init);
            }

            m_wait_for_init = StartCoroutine(WaitAndDo(
              () => { return CurrentItem != null && CurrentItem.ViewAvailable; },
              () =>
              {
                  FirstSelected = CurrentItem.View.GetComponent<Selectable>();
                  EventSystem.current.SetSelectedGameObject(CurrentItem.View.FirstSelected.gameObject);

                  m_wait_for_init = null;
              }));
        }

        private Vector2 m_prev_drag;
		/// <summary>
		/// Records the sign of the current transit so OnFingerDrag can tell when it flips. It then
		/// nudges the items by 15% of the view width in the direction of the first drag delta; for
		/// a 1080-wide rect that is 162 pixels.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData)
		{
			if (CurrentItem == null)
			{
				return;
			}

            m_current_item_transit = GetCurrentItemTransitValue();

			m_prev_drag = eventData.position;
            OnFingerDrag(0.15f * Mathf.Sign(eventData.delta.x) * (transform as RectTransform).rect.width);
        }

        /// <summary>
        /// Picks the switch direction. If too little of the current item's mask is visible, it goes
        /// to the next item; otherwise, if too little of the player is unblocked, it goes to the
        /// previous item. It stays put (0, which snaps items back) at either end, while busy, or
        /// when both amounts pass the threshold.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
		{
			if (CurrentItem == null)
			{
				return;
			}

            // not enough to switch, return
            int _switch = 0;
		    if (CurrentItem.MaskInViewAmount < DragSwitchVisibilityThreshold)
		    {
		        // check if last item
		        // if next not available, check
		        _switch = ItemsPending == 0 || m_transistion_in_progress ? 0 : 1;
            }
		    else if (CurrentItem.PlayerNotBlockedInViewAmount < DragSwitchVisibilityThreshold)
		    {
		        _switch = m_current_item == 0 || m_transistion_in_progress ? 0 : -1;
            }

            // if one frame away
            if (m_switch_after_a_frame_routine != null)
            {
                StopCoroutine(m_switch_after_a_frame_routine);
            }
            // The frame is captured so the switch runs on a later frame. A new drag or flick can
            // still cancel it by stopping m_switch_after_a_frame_routine.
            var frame = Time.frameCount;
		    m_switch_after_a_frame_routine = StartCoroutine(WaitAndDo(
                () => { return Time.frameCount != frame ? true : false; },
		        () =>
                {
                    SwitchItem(_switch);

                    m_switch_after_a_frame_routine = null;
		        }));
		}

        // if one frame away from switch and fresh drag, cancel. OnBeginDrag should take care of the resume
        private Coroutine m_switch_after_a_frame_routine;

        /// <summary>
        /// Feeds the horizontal pixel movement since the last drag event; m_prev_drag is updated
        /// afterwards so each call only sees its own frame's delta.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
		{
			if (CurrentItem == null)
			{
				return;
			}

			OnFingerDrag(GetDragDelta(m_prev_drag, eventData.position));
			m_prev_drag = eventData.position;
        }

        /// <summary>
        /// A flick to the left (negative x) becomes +1 (next), and a flick to the right becomes -1
        /// (previous). The move is turned into 0 (snap back) unless the item is fully visible in
        /// the relevant measure. Any end-of-drag switch still waiting a frame is cancelled so the
        /// flick wins.
        /// </summary>
        public void OnFlick(Vector2 direction, WDPointerEventData data)
        {
            if (CurrentItem == null)
            {
                return;
            }
            // busy, fix for the case when drag ended mid view update
            if (m_transistion_in_progress)
            {
                return;
            }
            // if a request to end drag
            if (m_switch_after_a_frame_routine != null)
            {
                StopCoroutine(m_switch_after_a_frame_routine);
            }

            var _sign = -1 * (int)Mathf.Sign(direction.x);

            // for safety. dont switch next unless completely visible
            var _vis = (_sign == 1 && CurrentItem.PlayerNotBlockedInViewAmount < 1f) || (_sign == -1 && CurrentItem.MaskInViewAmount < 1f);
            _sign = _vis ? 0 : _sign;

            if (LogVerbose)
            {
                Debug.Log("UIStreamView: OnFlick, pending=" +  ItemsPending.ToString() + ", sign=" + _sign.ToString() + ", vis=" + _vis.ToString() +", busy=" + m_transistion_in_progress.ToString() + ", pl=" + PreloadVideo.ToString() + "/" + m_prev_preload_videos_count.ToString());
            }

            SwitchItem(_sign);
        }

        /// <summary>
        /// Items after the current one: with 5 handles and current index 2 this is 2, and on the
        /// last item it is 0.
        /// </summary>
        private int ItemsPending { get { return m_item_handlers.Count - 1 - m_current_item; } }
		/// <summary>
		/// Null while the list is empty or the index is out of range, which the input handlers
		/// check before doing anything.
		/// </summary>
		public UIStreamItemHandle CurrentItem { get { return m_item_handlers == null || m_current_item < 0 || m_current_item >= m_item_handlers.Count ? null : m_item_handlers[m_current_item]; } }
 
		/// <summary>
		/// Keeps the screen awake while this view exists and sizes PreloadVideo from the video
		/// player pool before any clips arrive.
		/// </summary>
		public override void Awake()
		{
            Initialise(null);
            SessionManager.Instance.AddListenerCurrentSessionChanged(CurrentSessionChanged);
            // sleep forever while this view is active
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
		    PreloadVideo = PoolLookUp.GetPool<VideoPlayerPool>("VIDEO_PLAYERS").PoolSize;
		}

        /// <summary>
        /// Each session change discards all items. The new session's stream then drives this view:
        /// a branch change stops pending coroutines and resets, clips becoming ready populate, and
        /// a play request jumps to a clip.
        /// </summary>
        private void CurrentSessionChanged(Session session)
        {
            if (session == null)
            {
                Reset();
                return;
            }

            Reset();

            session.Stream.AddListenerForStreamDidBranch((currentTunable) =>
            {
                StopAllCoroutines();
                Reset();
            });
            session.Stream.OnClipsReady += (clips, branchID) =>
			{
                OnPopulate(clips, branchID);
			};
            session.Stream.playClip += OnPlayClip;
        }

        private void Start()
		{
			Initialise(null);
		}

		/// <summary>
		/// Appends one handle per clip. The initialStartPosition argument is always overwritten by
		/// the playlist index saved for the current branch. A null branch id logs an error and an
		/// empty list returns, in both cases without requesting more clips.
		/// </summary>
		private void OnPopulate(List<Clip> clips, string branchID, int initialStartPosition = 0)
		{
			if (branchID == null)
            {
                Debug.LogError("UIStreamView: Stream view branch id is null");
                return;
            }

            if (clips.Count == 0)
			{
				return;
			}

            initialStartPosition = SessionManager.Instance.CurrentSession.Stream.GetClipModel.GetPlaylistIndexForCurrentBranch();
            m_branch_id = branchID;

			Debug.Log("UIStreamView: Populating with clips, " + clips.Count);

            List<UIStreamItemHandle> _items = new List<UIStreamItemHandle>();
            if (clips.Count != 0)
            {
                clips.ForEach(x =>
                {
                    var _item = new UIStreamItemHandle();
                    _item.Initialise(x);
                    _item.Index = ++m_view_index_counter;

                    _items.Add(_item);
                });

                // set default position incase this is a new set
                var _current_position = m_item_handlers.Count == 0 ? initialStartPosition : m_current_item;
                _items.ForEach(x =>
                {
                    if (x.Index != _current_position)
                    {
                        x.SetTransitValue(x.Index < _current_position ? -1 : 1);
                    }
                });

                // The first batch needs a full setup: the current index is set, views and videos
                // around it are prepared, the current item is snapped to 0 without a tween, the
                // player model is pointed at it, and the draw order is sorted. Later batches only
                // extend the preload window.
                var _first_update =  m_item_handlers.Count == 0;
                m_item_handlers.AddRange(_items);

                if (_first_update)
                {
                    m_current_item = initialStartPosition;

                    PrepareView(m_current_item, LoadViewAhead, LoadViewBehind);//update all in front and back
                    PrepareVideo(m_current_item, PreloadVideo);//prepare - this is just to skip the broadcast
                    
                    m_item_handlers[m_current_item].SetTransitValue(0f);// reset - no tween
                    PlayerModel.Instance.SetCurrentPlayer(CurrentItem.View.Player);

                    SortViewOrderByIndex();

                    AnyKeyUp();// play
                }
                else
                {
                    PreloadInDirection(m_current_item, m_last_preload_direction);
                }
            }

            // update repository
            if (m_item_handlers.Count - m_current_item < 4)
            {
                SessionManager.Instance.CurrentSession.RequestMoreClips();
            }
        }

        /// <summary>
        /// Looks up the clip in the current branch's clip list. If found, its position is saved as
        /// the branch playlist index and the whole list is rebuilt, so OnPopulate starts there. A
        /// clip not in the branch is ignored.
        /// </summary>
        private void OnPlayClip(Clip clip)
        {
            // look up branch id, if on current tunable, then switch
            var _cur_tunable = SessionManager.Instance.CurrentSession.Stream.CurrentTunable;
            var _branch_id = _cur_tunable != null ? _cur_tunable.Value.branchId : null;
            var _all = SessionManager.Instance.CurrentSession.Stream.GetClipModel.ClipsForBranch(_branch_id).ToList();
            var _idx = _all.FindIndex(x => { return x.id == clip.id; });
            if (_idx != -1)
            {
                SessionManager.Instance.CurrentSession.Stream.GetClipModel.SetPlaylistIndexForBranch(_idx, _branch_id);
                Reset();
                OnPopulate(_all, _branch_id);
            }
        }

        /// <summary>
        /// Videos and views are released while the handles are still in the list, because both
        /// release methods iterate m_item_handlers; clearing first would leave them held. The index
        /// becomes 0 rather than -1.
        /// </summary>
        private void Reset()
        {
            ReleaseAllVideos();
            ReleaseAllViews();

            m_item_handlers.Clear();
            m_current_item = 0;
			m_view_index_counter = -1;

            m_transistion_in_progress = false;
        }

        /// <summary>
        /// Clearing the prepared flags makes PrepareView prepare every index again for the next
        /// list.
        /// </summary>
        private void ReleaseAllViews()
        {
            m_prepared_views.Clear();
            m_item_handlers.ForEach(x =>
            {
                x.Release();
            });
        }

        /// <summary>
        /// Clearing the cached window stops the next PrepareVideo from skipping a window that
        /// matches the released one.
        /// </summary>
        private void ReleaseAllVideos()
        {
            m_prev_preload_videos_start = 0;
            m_prev_preload_videos_count = 0;
            m_item_handlers.ForEach(x =>
            {
                x.ReleaseVideo();
            });
        }

        /// <summary>
        /// The window is built around m_current_item and clamped to the list; with current 0, one
        /// behind, one ahead and 5 items it covers 0..1. An index already flagged prepared is
        /// skipped. A failed Prepare leaves the flag false, so the next call retries it.
        /// </summary>
        private void PrepareView(int pivot, int loadviewahead, int loadviewbehind)
		{
			int _start = m_current_item - loadviewbehind;
			_start = _start < 0 ? 0 : _start;
			int _next = m_current_item + loadviewahead;
			_next = _next > m_item_handlers.Count - 1 ? m_item_handlers.Count - 1 : _next;

			int _count = (_next - _start) + 1;

			foreach (var _index in Enumerable.Range(_start, _count))
            {
                // check if player has been prepared
                if (!m_prepared_views.ContainsKey(_index))
                {
                    m_prepared_views.Add(_index, false);
                }
                if (m_prepared_views[_index])
                {
                    continue;
                }

                if (!m_item_handlers[_index].Prepare())
                {
                    Debug.LogError("UIStreamView: Failed to prepare view, " + m_item_handlers[_index].Clip?.title);
                }
                else
                {
                    m_prepared_views[_index] = true;
                }
            }
        }

        /// <summary>
        /// Uses the same window as PrepareView around m_current_item, without clamping its upper
        /// end. Every handle outside it is released and its prepared flag cleared so PrepareView
        /// will prepare it again when it comes back into range.
        /// </summary>
        private void ReleaseViewsOutsideRange(int pivot, int loadviewahead, int loadviewbehind)
        {
            int _start = m_current_item - loadviewbehind;
            _start = _start < 0 ? 0 : _start;
            int _next = m_current_item + loadviewahead;
            int _count = (_next - _start) + 1;

            int _index = 0;
            string _log_released = "";
            m_item_handlers.ForEach(x =>
            {
                var _release = !(_index >= _start && _index <= _start + (_count - 1));
                if (_release)
                {
                    x.Release();
                    // remove the prepared flag
                    if (m_prepared_views.ContainsKey(_index))
                    {
                        m_prepared_views[_index] = false;
                    }
                }
                _log_released += (_release ? "[" + _index.ToString() + "]" : _index.ToString()) + ", ";

                _index++;
            });
        }

		/// <summary>
		/// The sign of count gives the direction. Forward covers pivot..pivot+count-1 and backward
		/// covers pivot-(count-1)..pivot: pivot 5 with count -2 gives 4..5. The range is clamped to
		/// the list, and an identical window to the last call returns early. Each video that
		/// prepares gets the end-of-playback handler.
		/// </summary>
		private void PrepareVideo(int pivot, int count)
		{
            var _dir = System.Math.Sign(count);
			var _count = Mathf.Abs(count);
            var _start = _dir == 1 ? pivot : pivot - (_count - 1);
			_start = _start < 0 ? 0 : _start;
            _count = _start + _count > m_item_handlers.Count ? m_item_handlers.Count - _start : _count;

            if (m_prev_preload_videos_start == _start && m_prev_preload_videos_count == _count)
            {
                return;
            }
            m_prev_preload_videos_start = _start;
            m_prev_preload_videos_count = _count;

			foreach (var _index in Enumerable.Range(_start, _count))
			{
				if (!m_item_handlers[_index].PrepareVideo())
				{
					Debug.LogError("UIStreamView: Failed to prepare video, " + m_item_handlers[_index].Clip.title);
					continue;
				}

			    m_item_handlers[_index].OnEndReached += OnPlayerEndReached;
			}
		}

        /// <summary>
        /// Last window prepared by PrepareVideo, compared to skip repeated identical preloads;
        /// ReleaseAllVideos zeroes it.
        /// </summary>
        private int m_prev_preload_videos_start;
        private int m_prev_preload_videos_count;
        /// <summary>
        /// Computes the window the same way as PrepareVideo, without the upper clamp. Each handle
        /// outside it is unsubscribed from end-of-playback and has its video released.
        /// </summary>
        private void ReleaseVideos(int pivot, int count)
        {
            var _dir = System.Math.Sign(count);
            var _ucount = Mathf.Abs(count);
            var _start = _dir == 1 ? pivot : pivot - (_ucount - 1);
			_start = _start < 0 ? 0 : _start;

            int _index = 0;
            string _log_released = "";
            m_item_handlers.ForEach(x =>
            {
                var _release = !(_index >= _start && _index <= _start + (_ucount - 1));
                if (_release)
                {
                    x.OnEndReached -= OnPlayerEndReached;
                    x.ReleaseVideo();
                }
                _log_released += (_release ? "[" + _index.ToString() + "]" : _index.ToString()) + ", ";

                _index++;
            });
        }

        /// <summary>
        /// Any subscribed handle can raise this, but it only advances when the current item is
        /// fully settled at transit 0, so it does nothing mid-drag or mid-tween.
        /// </summary>
        private void OnPlayerEndReached()
        {
            // if currently in view
            if (CurrentItem.TransitValue == 0)
            {
                Next();
            }
        }

        public void Next()
        {
            SwitchItem(1);
        }

        /// <summary>
        /// On losing focus, the current index is stored as the branch playlist index so OnPopulate
        /// can resume there; the null-conditional chain tolerates a missing session or stream.
        /// </summary>
        public void OnFocus(bool focus)
        {
            m_Focus = focus;

            // did we lose focus while playing
            if (!focus)
            {
                // cache pos
                SessionManager.Instance?.CurrentSession?.Stream?.GetClipModel?.SetPlaylistIndexForCurrentBranch(m_current_item);
            }
        }

        /// <summary>
        /// Sends an OPEN_CHANNEL_SELECTION action event from this object to any
        /// IActionWithIDEventHandler reached by FireEvent.
        /// </summary>
        public void OnMenuButton()
        {
            var _pointerData = new WDBaseEventData(gameObject);

            this.FireEvent<IActionWithIDEventHandler>(_pointerData,
                (x, y) =>
                {
                    x.OnActionWithID("OPEN_CHANNEL_SELECTION", _pointerData);
                });
        }

        /// <summary>
        /// Remote-driven switch that respects the current item's CanSwitch; remote=true is passed
        /// on to the outgoing view's notification.
        /// </summary>
        public void OnNextButton()
        {
            if (CurrentItem.CanSwitch == false)
            {
                return;
            }

            SwitchItem(1, true);
        }

        public void OnPreviousButton()
        {
            if (CurrentItem.CanSwitch == false)
            {
                return;
            }

            SwitchItem(-1, true);
        }

        public void EnterButton()
        {
        }

        public void AnyKeyDown()
        {
        }

        public void AnyKeyUp()
        {
        }

        public void OnBackButton()
        {
        }

        public void OnEnterButton()
        {
        }

        /// <summary>
        /// A target outside the list turns the move into 0 (snap back). On the last item the stream
        /// is first asked to change branch, and if it does this returns, before the busy check.
        /// Otherwise the busy flag is set until the target item reaches transit 0.
        /// </summary>
        private void SwitchItem(int delta, bool remote = false)
		{
		    var _next = m_current_item + delta;
            if (_next < 0)
		    {
		        delta = 0;
		        _next = m_current_item;
            }
            else if (_next > m_item_handlers.Count - 1)
		    {
		        delta = 0;
		        _next = m_current_item;
            }

            if (delta == 0 && ItemsPending == 0)
            {
                if (SessionManager.Instance.CurrentSession.Stream.ChangeBranchOnEndStream())
                {
                    return;
                }
            }

            // busy, fix for the case when drag ended mid view update
            if (m_transistion_in_progress)
            {
                return;
            }

            m_transistion_in_progress = true;
            WaitAndDoAfterTransition(_next, () =>
            {
                m_transistion_in_progress = false;
            });

            // Snap back: the current item tweens to 0 and any neighbours tween to their parked -1
            // or +1.
            if (delta == 0)
            {
                ApplyTransition(m_current_item, RateOfFlickTransition, 0);
                if (ItemsPending > 0)
                {
                    ApplyTransition(m_current_item + 1, RateOfFlickTransition, 1);
                }
                if (m_current_item != 0)
                {
                    ApplyTransition(m_current_item - 1, RateOfFlickTransition, -1);
                }
                return;
            }

            // These calls run before m_current_item changes. The outgoing view is the one
            // notified, and ApplyTransition computes fade against the old index, so only the
            // incoming item fades. For example, with current 3 and delta 1, item 3 tweens to -1,
            // item 4 to 0, and the current index becomes 4.
            BroadcastSwitchEvent(delta, remote);

            PreloadWhenTransitionIsComplete(_next, delta);

            ApplyTransition(m_current_item, RateOfFlickTransition, -delta);
            ApplyTransition(_next,          RateOfFlickTransition, 0);

            m_current_item = _next;

            PlayerModel.Instance.SetCurrentPlayer(CurrentItem.View.Player);

            // update focus
            FirstSelected = CurrentItem.View.GetComponent<Selectable>();
            EventSystem.current.SetSelectedGameObject(CurrentItem.View.FirstSelected.gameObject);

            // update repository
            if (m_item_handlers.Count - m_current_item < 4)
            {
                SessionManager.Instance.CurrentSession.RequestMoreClips();
            }
        }

        private void BroadcastSwitchEvent(int delta, bool remote)
        {
            if (delta > 0)
            {
                m_item_handlers[m_current_item].View?.MovedToNextClip(remote);
            }
            else
            {
                m_item_handlers[m_current_item].View?.MovedToPreviousClip(remote);
            }
        }

        /// <summary>
        /// Converts pixels to a fraction of screen width (108 px on a 1080-wide screen adds 0.1)
        /// and applies it to the current item and each neighbour. The previous item stays still
        /// while dragging right if the current player is fully unblocked.
        /// </summary>
        private void OnFingerDrag(float h_drag_delta)
        {
            // where the next, back and current are getting respective drag delta
            // sign 1 drag right
            var _sign = Mathf.Sign(h_drag_delta);
            var _percent = h_drag_delta / Screen.width;
            OffsetTransit(m_current_item,       _percent);

            var _same_direction_change = false;
            // A direction change counts when the current item sits at 0 or its transit sign
            // differs from the last call. A partly visible neighbour on the side opposite to the
            // last preload then triggers a preload toward it.
            if (CurrentItem.TransitValue == 0 || GetCurrentItemTransitValue() != m_current_item_transit)
            {
                _same_direction_change = true;
            }

            if (ItemsPending > 0)
            {
                var _next_percent = _percent;
                OffsetTransit(m_current_item + 1,_next_percent);
                if ( _same_direction_change && Mathf.Abs(m_item_handlers[m_current_item + 1].TransitValue) != 1f && m_last_preload_direction < 0)
                {
                    Debug.Log("UIStreamView: Changed direction, preloading next");
                    PreloadInDirection(m_current_item, 1);
                }
            }

            if (m_current_item != 0)
            {
                var _back_percent = (_sign == 1 && CurrentItem.PlayerNotBlockedInViewAmount == 1f) ? 0 : _percent;
                OffsetTransit(m_current_item - 1, _back_percent);
                if (_same_direction_change && Mathf.Abs(m_item_handlers[m_current_item - 1].TransitValue) != 1f && m_last_preload_direction > 0)
                {
                    PreloadInDirection(m_current_item, -1);
                }
            }

            // update
            m_current_item_transit = GetCurrentItemTransitValue();
        }

        /// <summary>
        /// Reduces the current transit to its sign: -1, 0 or 1.
        /// </summary>
        private int GetCurrentItemTransitValue()
        {
            return CurrentItem.TransitValue > 0 ? 1 : (CurrentItem.TransitValue < 0 ? -1 : 0);
        }

        /// <summary>
        /// The handle is captured now, so the wait follows that item even if m_current_item or the
        /// list changes before it settles; it waits for an exact 0.
        /// </summary>
        private Coroutine WaitAndDoAfterTransition(int idx, System.Action callback)
        {
            UIStreamItemHandle _handle = m_item_handlers[idx];
            return StartCoroutine(WaitAndDo(
                () => { return _handle.TransitValue == 0 ? true : false; },
                () =>
                {
                    callback();
                }));
        }

        // used when switching manually
        private void PreloadWhenTransitionIsComplete(int idx, int direction)
        {
            if (m_wait_for_transit != null)
            {
                StopCoroutine(m_wait_for_transit);
                m_wait_for_transit = null;
            }

            m_wait_for_transit = WaitAndDoAfterTransition(idx, () =>
            {
                m_wait_for_transit = null;

                PreloadInDirection(m_current_item, direction);
            });
        }

        /// <summary>
        /// Releases videos and views outside the new window before preparing inside it, then
        /// re-sorts the draw order and records the direction for later drags.
        /// </summary>
        private void PreloadInDirection(int id, int direction)
        {
            // cacheing the index here because switching branchs will clear this result and scramble the zeroth index
            SessionManager.Instance.CurrentSession.Stream.GetClipModel.SetPlaylistIndexForCurrentBranch(id);

            ReleaseVideos(id, PreloadVideo * direction);                        // release
            ReleaseViewsOutsideRange(id, LoadViewAhead, LoadViewBehind);        // hide
            PrepareView(id, LoadViewAhead, LoadViewBehind);                     // prepare view in advance
            PrepareVideo(id, PreloadVideo * direction);                         // preload

            SortViewOrderByIndex();

            m_last_preload_direction = direction;
        }

        // local
        private void OffsetTransit(int item_id, float delta)
        {
            // apply
            UIStreamItemHandle _handle = m_item_handlers[item_id];
            bool _edge = item_id != m_current_item;

            var _value = delta + _handle.TransitValue;
            _handle.SetTransit(_value, -1, 1, _edge);
        }

        // one way
        // damped transition
        // get limit or reset limiter
        private void ApplyTransition(int item_id, float rate, float value)
        {
            var _fade = m_Focus && item_id != m_current_item;// no transition effect if not focused

            // reset limiter after drag
            m_item_handlers[item_id].View.SetTransit(m_item_handlers[item_id].TransitValue, -1, 1);

            // trigger transition
            m_item_handlers[item_id].Transit(rate, value, _fade);
        }
        
        // input delta of raw touch -- frame to frame
        private float GetDragDelta(Vector2 start, Vector2 current)
        {
            return current.x - start.x;
        }

        private UIStreamItemPool m_pool;

        // re-order
        private void SortViewOrderByIndex()
        {
            foreach (var _index in m_pool.Items.Where(h => m_pool.IsAvailable(h) == false).OrderBy(x => ((UIStreamItemHandle)m_pool.GetOwner(x)).Index).ToArray())
            {
                UIStreamItemHandle _handle = (UIStreamItemHandle)m_pool.GetOwner(_index);
                if (_handle.ViewAvailable)
                {
                    _handle.View.transform.SetAsFirstSibling();
                }
            }
        }

        /// <summary>
        /// Transit sign seen at the last drag step; OnFingerDrag compares against it to detect a
        /// flip.
        /// </summary>
        private int m_current_item_transit;
        private bool _transit_value_dirty = false;

        private Coroutine m_wait_for_transit;
        private Coroutine m_wait_for_init;

        /// <summary>
        /// WaitUntil checks the predicate once per frame, then the callback runs once.
        /// </summary>
        private IEnumerator WaitAndDo(System.Func<bool> predicate, System.Action callback)
        {
            yield return new WaitUntil(predicate);

            callback?.Invoke();
        }

        /// <summary>
        /// Maps list index to whether its view is currently prepared; missing keys are added as
        /// false by PrepareView.
        /// </summary>
        private Dictionary<int, bool> m_prepared_views = new Dictionary<int, bool>();

        GameObject IUniversalControl.gameObject => base.gameObject;

    }
}
