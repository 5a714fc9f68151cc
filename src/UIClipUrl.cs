/*
 * Shows the clip string of the parent UIStreamItemView's clip in this Text, updating on
 * OnClipChanged while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIClipUrl : MonoBehaviour
{
  private void OnEnable()
  {
    var parent = GetComponentInParent<UIStreamItemView>();

    parent.OnClipChanged.AddListener(OnClipChanged);

    Set(parent.Clip.clip);
  }

  private void OnDisable()
  {
    GetComponentInParent<UIStreamItemView>()?.OnClipChanged.RemoveListener(OnClipChanged);
  }

  private void OnClipChanged(Clip c)
  {
    Set(c.clip);
  }

  /// <summary>
  /// Writes whatever string it is given into the Text.
  /// </summary>
  private void Set(string title)
  {
    GetComponent<Text>().text = title;
  }
}
