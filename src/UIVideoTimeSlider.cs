/*
 * A seek bar for the VideoPlayerHandler above it. Each frame it draws the buffered and played
 * fill, places the knob at the current or seek position and shows the remaining time. Dragging the
 * knob, or pressing the arrow keys while the knob is selected, seeks through StartSeek and EndSeek
 * on the handler. These actions are logged through ClipLogModel when one is set. The bar grows
 * taller while a seek interaction is active.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Norvanor.UI;

public class UIVideoTimeSlider : MonoBehaviour, IClipLogModelHolder
{
    public ClipLogModel ClipLogModel { get; set; }

    const bool LogVerbose = false;

    [Header("Links")]
    [SerializeField] private Image m_buffered;
    [SerializeField] private Image m_playing;
    [SerializeField] private Image m_knob;
    [SerializeField] private Text m_Label;

    private bool            isSeeking;
    private VideoPlayerHandler m_VideoPlayerHandler;

    void Start()
    {
        m_VideoPlayerHandler = GetComponentInParent<VideoPlayerHandler>();

        /* Drag event. */
        m_knob.gameObject.AttachAction(UnityEngine.EventSystems.EventTriggerType.BeginDrag, OnKnobBeginDrag);
        m_knob.gameObject.AttachAction(UnityEngine.EventSystems.EventTriggerType.Drag, OnKnobDrag, null, true);
        m_knob.gameObject.AttachAction(UnityEngine.EventSystems.EventTriggerType.EndDrag, OnKnobEndDrag);
    }

    void OnEnable()
    {
        m_VideoPlayerHandler = GetComponentInParent<VideoPlayerHandler>();
    }

    private bool _isDraggingKnob;

    void Update()
    {
        if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == m_knob.gameObject)
        {
            // Times are in milliseconds: a key press jumps 10 seconds, and a held key moves 60
            // seconds per second of frame time. On the press frame, both the press branch and the
            // hold branch run.
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                m_VideoPlayerHandler.StartSeek(m_VideoPlayerHandler.SeekPosition + 10000);
                LogEvent("jumpForward");
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                m_VideoPlayerHandler.StartSeek(m_VideoPlayerHandler.SeekPosition - 10000);
                LogEvent("jumpBackward");
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                m_VideoPlayerHandler.StartSeek(m_VideoPlayerHandler.SeekPosition + (int)(60000 * Time.deltaTime));
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                m_VideoPlayerHandler.StartSeek(m_VideoPlayerHandler.SeekPosition - (int)(60000 * Time.deltaTime));
            }
            // Releasing either arrow key ends the seek.
            if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.LeftArrow))
            {
                m_VideoPlayerHandler.EndSeek();
            }

        }

        // The height animates over 0.5 s, to 14 when a seek interaction starts and back to 4 when
        // it ends. It runs only when that state changes.
        if(isSeeking != m_VideoPlayerHandler.IsSeekingInteractionActive)
        {
            isSeeking = m_VideoPlayerHandler.IsSeekingInteractionActive;
            Vector2 target = GetComponent<RectTransform>().sizeDelta;
            if(isSeeking)
            {
                target.y = 14f;
            }
            else
            {
                target.y = 4f;
            }
            GetComponent<RectTransform>().DOSizeDelta(target, 0.5f);
        }

		long current = 0;
		long remaining = 0;
		if(m_VideoPlayerHandler.VideoDuration > 0)
        {
        	// While seeking, the seek target is shown instead of the playback position, so the
        	// label and knob follow the scrub.
        	current 		= isSeeking || m_VideoPlayerHandler.IsSeeking ? m_VideoPlayerHandler.SeekPosition : m_VideoPlayerHandler.CurrentPosition;
			remaining 		= m_VideoPlayerHandler.VideoDuration - current;
		}
		// When the duration is 0 or less, remaining stays 0 and the label reads "00:00".
		m_Label.text 	= ReadableTime(remaining);

        if (m_VideoPlayerHandler.VideoDuration == 0)
        {
            return;
        }

        var rect            = (m_knob.transform.parent as RectTransform).rect;
        // The knob centre runs from 45% of its width in from the left edge, across the track width
        // minus 90% of the knob width. For example, with a 500-wide track and a 20-wide knob, x
        // goes from 9 to 491 and is 250 at half the duration.
        float knobWidth     = rect.width - m_knob.rectTransform.sizeDelta.x * 0.9f;

        m_knob.GetComponent<RectTransform>().anchoredPosition = new Vector2((m_knob.rectTransform.sizeDelta.x * 0.45f) + knobWidth * current / m_VideoPlayerHandler.VideoDuration, 0);

        // Both fill amounts are fractions of the total duration.
        m_buffered.fillAmount   = (float)m_VideoPlayerHandler.BufferedPosition / m_VideoPlayerHandler.VideoDuration;
        m_playing.fillAmount    = (float)m_VideoPlayerHandler.CurrentPosition / m_VideoPlayerHandler.VideoDuration;
    }

    /// <summary>
    /// Formats as mm:ss, with an hh: prefix when the hour part is not zero. For example, 3,723,000
    /// ms gives "01:02:03" and 65,000 ms gives "01:05".
    /// </summary>
    public static string ReadableTime(long milliseconds)
    {
        List<string> parts      = new List<string>();
        System.Action<int, string> formatPart = (int val, string unit) =>
        {
            parts.Add(val.ToString("D2") + unit);
        };
        try
        {
            TimeSpan ts                 = TimeSpan.FromMilliseconds(milliseconds);
            if (ts.Hours != 0)
            {
                formatPart(ts.Hours, ":");
            }
            formatPart(ts.Minutes, ":");
            formatPart(ts.Seconds, "");
            return string.Join("", parts);
        }
        catch (OverflowException e)
        {
            Debug.Log($"Timespan error: " + e.Message);
            return "00:00";
        }
    }

    private void OnKnobBeginDrag(System.Object obj)
    {
        _isDraggingKnob = true;
        LogScrubEvent(true);
    }

    private void OnKnobDrag(System.Object obj)
    {
        if(_isDraggingKnob)
        {
            UnityEngine.EventSystems.PointerEventData data = obj as UnityEngine.EventSystems.PointerEventData;
            // Drag events without a press camera are ignored.
            if(data.pressEventCamera == null) 
            {
                return;
            }
            var localp = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_knob.transform.parent as RectTransform, Input.mousePosition, data.pressEventCamera, out localp);
            var rect            = (m_knob.transform.parent as RectTransform).rect;

            // The seek target is the pointer's fraction across the track times the duration. For
            // example, 100 units from the left edge of a 400-wide track on a 60,000 ms clip gives
            // 15,000.
            long milisec        = (long)(m_VideoPlayerHandler.VideoDuration * ((localp.x - rect.x) / rect.width));
            m_VideoPlayerHandler.StartSeek(milisec);
        }
    }

    private void OnKnobEndDrag(System.Object obj)
    {
        m_VideoPlayerHandler.EndSeek();
        _isDraggingKnob = false;
        LogScrubEvent(false);
    }

    private void LogScrubEvent(bool scrubStart)
    {
        Dictionary<string, string> payload = new Dictionary<string, string>();
        payload.Add("detail", scrubStart ? "start" : "end");
        LogEvent("scrub", payload);
    }

    public void LogEvent(string eventString, IDictionary<string, string> payload = null, bool sendNow = false)
    {
        // Nothing is logged when no ClipLogModel is set; the two middle arguments are always
        // passed as null.
        ClipLogModel?.LogEvent(eventString, payload, null, null, sendNow);
    }
}
