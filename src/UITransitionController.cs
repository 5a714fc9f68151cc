/*
 * Drives a transition value between -1 and 1. The value sets the player's volume, slides Translate
 * for negative values, optionally fades the player GUI, hides the children at either end and is
 * broadcast through OnTransitValueChange. Transit moves toward a target at a per-second rate
 * inside a coroutine, while setting CurrentValue jumps straight to a value.
 */
using UnityEngine;
using UnityEngine.Events;

public class UITransitionController : MonoBehaviour
{
    [System.Serializable]
    public class TransitionEvent : UnityEvent<float>
    {

    }

    public TransitionEvent      OnTransitValueChange;
    public bool                 FadeUI { get; set; }
    public CanvasGroup          PlayerGUICanvas;
    public TranslateOnlySelf    Translate;
    public VideoPlayerHandler   Player;

    private float m_value;
    private Vector2 m_out_position;

    public float CurrentValue
    {
        get { return m_value; }
        set { SetValue(value); }
    }

    public void Transit(float rate, float value)
    {
        // The running transition is stopped first, so only one coroutine moves the value at a
        // time.
        StopTransition();
        this.StartCoroutine(TransitTo(rate, value));
    }

    public void StopTransition()
    {
        StopAllCoroutines();
    }

    System.Collections.IEnumerator TransitTo(float rate, float value)
    {
        value                   = Mathf.Clamp(value, -1f, 1f);
        float direction         = Mathf.Sign(value - m_value);
        float min = 0f, max     = 0f;
        // The clamp range is the half of -1..1 that holds the target. For example, moving from 0.5
        // toward -0.4 uses min -1 and max 0, so the first step clamps the value straight to 0.
        if (direction == -1f)
        {
            min                 =  (value >= 0f ? 0 : -1);
            max                 =  (value >= 0f ? 1 : 0);
        }
        else
        {
            min                 =  (value <= 0f ? -1 : 0);
            max                 =  (value <= 0f ? 0 : 1);
        }

        Debug.Log($"{gameObject.name}: Transiting from: {m_value}, to: {value}\n\tmin: {min}, max: {max}");
        while(m_value != value)
        {
            TransitTowards(rate * Time.deltaTime * direction, value, min, max);
            yield return null;
        }
    }

    void Start()
    {
        var bounds          = RectTransformUtility.CalculateRelativeRectTransformBounds(transform);
        // The x width of the bounds of this transform and its children is the base off-screen
        // distance for Translate.
        m_out_position      = new Vector2(bounds.size.x, 0f);
    }

    void OnValueChange(float value)
    {
        // Volume is 100 at value 0, 50 at ±0.5 and 0 at ±1.
        Player.Volume       = 100f * (1f - Mathf.Abs(value));

        if(Translate != null)
        {
            // Only negative values move the panel. With bounds 800 wide and a sizeDelta x of 200,
            // x is -1000 at value -1 and -500 at -0.5.
            float cvalue        = Mathf.Clamp(value, -1f, 0f);
            Vector2 position    = (m_out_position + Translate.GetComponent<RectTransform>().sizeDelta) * cvalue;
            Translate.SetLocalPosition(position);
        }

        if(PlayerGUICanvas != null && FadeUI)
        {
            // Alpha is 1 at the centre and 0 at either end.
            PlayerGUICanvas.alpha = 1f - Mathf.Abs(m_value);
        }
    }

    void SetValue(float value)
    {
        m_value = value;
        OnValueChange(m_value);
        foreach(Transform child in transform)
        {
            // Children are hidden only when the value is exactly -1 or 1.
            child.gameObject.SetActive(m_value == -1f || m_value == 1f ? false : true);
        }

        if(OnTransitValueChange != null)
        {
            OnTransitValueChange.Invoke(m_value);
        }
    }

    void TransitTowards(float step, float value, float min, float max)
    {
        float val               = m_value + step;
        val                     = Mathf.Clamp(val, min, max);
        
        SetValue(val);
    }
}
