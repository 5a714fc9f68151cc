/*
 * Shows itself only when the parent clip has a publisher tunable. On click, it logs
 * clipActionTriggered and switches the session stream to that tunable.
 */
using UnityEngine;

public class UIPublisherButton : MonoBehaviour, IClipLogModelHolder
{
  public ClipLogModel ClipLogModel { get; set; }

  private Clip _currentClip;

  public void OnClick()
  {
    // Does nothing without a publisher tunable; ClipLogModel must be assigned before a click
    // reaches this point.
    if (_currentClip?.publisher != null && _currentClip?.publisher?.tunable != null)
    {
      ClipLogModel.LogEvent("clipActionTriggered");
      Singleton<SessionManager>.Instance.CurrentSession.Stream.CurrentTunable = _currentClip?.publisher?.tunable;
    }
  }

  private void OnEnable()
  {
    var parent = GetComponentInParent<UIStreamItemView>();

    Set(parent.Clip);

    parent.OnClipChanged.AddListener(OnClipChange);
  }

  private void OnDisable()
  {
    GetComponentInParent<UIStreamItemView>()?.OnClipChanged.RemoveListener(OnClipChange);
  }

  private void OnClipChange(Clip c)
  {
    Set(c);
  }

  private void Set(Clip c)
  {
    _currentClip = c;

    // Hides the object when there is no tunable, including when the clip is null.
    if (_currentClip?.publisher?.tunable == null)
    {
      gameObject.SetActive(false);
      return;
    }

    gameObject.SetActive(true);
  }
}
