/*
 * Keeps a Toggle in step with the boost flag of the clip shown by the enclosing stream item view.
 * User changes are written back to that clip with SetBoost and logged as "boost" or "unboost".
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBoostToggle : MonoBehaviour, IClipLogModelHolder
{
    public ClipLogModel ClipLogModel { get; set; }

    private Clip _currentClip;
    private UIStreamItemView _item;

    void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(OnValueChange);
        _item = GetComponentInParent<UIStreamItemView>();
    }

    void OnEnable()
    {
        _currentClip = _item.Clip;
        _item.OnClipChanged.AddListener(OnClipChanged);
        // With no clip yet, the toggle keeps its current state until the view raises
        // OnClipChanged.
        if(_currentClip == null)
        {
            return;
        }
        OnClipChanged(_currentClip);
    }

    void OnDisable()
    {
        _item.OnClipChanged.RemoveListener(OnClipChanged);
    }

    void OnClipChanged(Clip c)
    {
        _currentClip                = c;
        // The listener is removed while isOn is set, so showing the clip's state does not call
        // SetBoost or log an event as if the user had toggled.
        GetComponent<Toggle>().onValueChanged.RemoveListener(OnValueChange);
        GetComponent<Toggle>().isOn = _currentClip.isBoosted;
        GetComponent<Toggle>().onValueChanged.AddListener(OnValueChange);
    }

    void OnValueChange(bool on)
    {
        if(_currentClip != null)
        {
            _currentClip.SetBoost(on);
            ClipLogModel?.LogEvent(on ? "boost" : "unboost", sendNow: true);
        }
    }
}
