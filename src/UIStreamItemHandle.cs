/*
 * A lightweight handle for one stream item that borrows a UIStreamItemView from UIStreamItemPool
 * only while it needs one. The clip, playback time and transition value live in a Context. That
 * Context is pushed into the view with SetContext and pulled back with GetContext when the view is
 * disabled, released or stops its player, so the item's state survives the view being reused.
 * Initialise must run before Prepare, and Prepare before PrepareVideo. Without a view, transit
 * calls log an error or fall back to the stored context.
 */
using System;
using System.Collections;
using Framework.Pool;
using UnityEngine;
using UnityEngine.Events;

public class UIStreamItemHandle : IPoolHandle
{
    public  UnityAction OnEndReached;

    public int ID { get { return m_view_id; } }
    public bool IsReady { get { return m_view_context != null; } }
    public bool ViewAvailable { get { return m_view != null; } }
    public Clip Clip { get { return m_view_context?.clip; } }
    public bool CanSwitch { get { return m_view == null ? false : m_view.CanSwitch; } }
    public UIStreamItemView View { get { return m_view; } }

    public int Index                                = -1;
    private int m_view_id                           = -1;
    const   bool LogVerbose                         = false;

    private bool m_initialised                      = false;
    /// <summary>
    /// Records whether the player was playing when the view was disabled. It stays null until a
    /// disable happens, so re-enabling resumes playback only after that.
    /// </summary>
    private bool? m_last_play_state                 = null;                  
    private UIStreamItemView m_view                 = null;
    private UIStreamItemView.Context m_view_context = null;

    public void Initialise(Clip clip = null)
    {
        // Replaces any earlier context, so the time restarts at 0.
        m_view_context                              = new UIStreamItemView.Context()
        {
            clip                                    = clip,
            time                                    = 0L,

        };
    }

    private void OnViewEnabled(bool enabled)
    {
        if(enabled)
        {
            ApplyContext(m_view, m_view_context);
            if(m_view.InViewFocused && m_last_play_state != null)
            {
                // Playback resumes two frames after re-enabling, through a coroutine on the view
                // itself. For example, if the view is enabled at frame 100, Play runs when
                // frameCount reaches 102.
                int frameCount          = Time.frameCount;
                m_view.StartCoroutine(
                    WaitAndDo(
                        () => { return Time.frameCount == frameCount + 2; },
                        () => 
                        {
                            m_view.Play((bool)m_last_play_state);
                        })
                    );
            }
        }
        else
        {
            // The context is saved before the player stops, so its current time is reused by the
            // next ApplyContext.
            SaveContext(m_view);
            m_last_play_state       = m_view.Player.IsPlaying;
            m_view.Play(false);
        }
    }

    public bool Prepare()
    {
        if(IsReady == false) 
        {
            UnityEngine.Debug.LogError($"UIStreamItemHandle: ignored prepare, handler not ready {Clip?.title}");
            return false;
        }

        // Item1 is the pool slot id, or -1 when no view is available.
        var pair              = PoolLookUp.GetPool<UIStreamItemPool>(UIStreamItemPool.POOL_ID).GetWithClip(this, m_view_context.clip.id);
        if(pair.Item1 == -1)
        {
            UnityEngine.Debug.LogError($"UIStreamItemHandle: no stream item views available for handle {Clip.title}");
            return false;
        }

        m_view                              = pair.Item2;
        ApplyContext(m_view, m_view_context);
        // If the handle gets the same slot back, the OnEnabled subscription, Show and renaming
        // have already happened, so only the context is reapplied.
        if(m_view_id == pair.Item1)
        {
            return true;
        }

        m_view_id                           = pair.Item1;
        m_view.OnEnabled                    += OnViewEnabled;
        // The stored transition is snapped to its sign. For example, -0.3 becomes -1, 0.7 becomes
        // 1, and 0 stays 0.
        if(m_view_context.transition < 0f)
        {
            m_view_context.transition       = -1f;
        }
        else if(m_view_context.transition > 0f)
        {
            m_view_context.transition       = 1f;
        }
        else
        {
            m_view_context.transition       = 0f;
        }

        m_view.Show();
        // The slot id is appended to the object's name each time a new slot is taken.
        m_view.gameObject.name             = $"{m_view.gameObject.name}-[{m_view_id}]";

        return true;
    }

    public void Release()
    {
        // Only a handle that holds a slot unsubscribes, saves its context, hides the view and
        // returns it to the pool. In every case the fields are cleared.
        if(m_view_id != -1)
        {
            m_view.OnEnabled                -= OnViewEnabled;
            SaveContext(m_view);
            m_view.Hide();
            PoolLookUp.GetPool<UIStreamItemPool>(UIStreamItemPool.POOL_ID).Release(m_view_id);
        }
        m_view_id                           = -1;
        m_view                              = null;
    }

    public bool PrepareVideo()
    {
        if(m_view == null)
        {
            ThrowErrorNoViewAvailable("Cannot prepare player");
            return false;
        }
        ApplyContext(m_view, m_view_context);

        // Each call adds a subscription, and ReleaseVideo removes one.
        m_view.OnEndReached                 += OnPlayernEndReached;
        // The player starts from the time kept in the context.
        return m_view.PreparePlayer(m_view_context.time);
    }

    public void ReleaseVideo()
    {
        if(m_view != null)
        {
            SaveContext(m_view);
            m_view.OnEndReached             -= OnPlayernEndReached;
            m_view.ReleasePlayer();
        }
    }

    private void OnPlayernEndReached()
    {
        if(OnEndReached != null)
            OnEndReached();
    }

    private void ApplyContext(UIStreamItemView view, UIStreamItemView.Context context)
    {
        view.SetContext(context);
    }

    private void SaveContext(UIStreamItemView view)
    {
        m_view_context                      = (UIStreamItemView.Context)view.GetContext();
    }

    private IEnumerator WaitAndDo(Func<bool> predicate, Action callback)
    {
        yield return new WaitUntil(predicate);
        if(callback != null)
            callback();
    }

    public void SetTransitValue(float v)
    {
        if(m_view == null)
        {
            // Without a view, the value goes into the context and is applied at the next Prepare.
            // It is snapped to -1, 0 or 1 when Prepare takes a new slot.
            m_view_context.transition = v;
            return;
        }
        m_view.SetDefaultTransitValue(v);
    }

    public void OnReset()
    {
    }

	public float PlayerNotBlockedInViewAmount
	{
		get
		{
			if( m_view != null )
			{
				return m_view.PlayerNotBlockedInViewAmount;
			}
			// Returns 1 when no view is bound.
			return 1f;
		}
	}

	public float TransitValue
	{
		get
		{
			if( m_view != null )
			{
				return m_view.TransitValue;
			}
			// Without a view, returns the stored context transition.
			return m_view_context.transition;
		}
	}

	public float MaskInViewAmount
	{
		get
		{
			if( m_view != null )
			{
				return m_view.MaskInViewAmount;
			}
			// Returns 1 when no view is bound.
			return 1f;
		}
	}

	public void SetTransit(float val, int min, int max, bool fade)
	{
        if(m_view != null)
        {
            m_view.SetTransit(val, min, max, fade);
            return;
        }
        ThrowErrorNoViewAvailable("Cannot set transit. ");
	}

	public void Transit(float rate, float value, bool fade)
	{
        if(m_view != null)
        {
            m_view.Transit(rate, value, fade);
            return;
        }
        ThrowErrorNoViewAvailable("Cannot animate transit. ");
	}

    private void ThrowErrorNoViewAvailable(string message)
    {
        // Only logs the message with the clip title; no exception is raised.
        UnityEngine.Debug.LogError($"UIStreamItemHandle: No view available for {Clip.title}. message: {message}");
    }
}
