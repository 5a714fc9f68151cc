/*
 * Shows the parent UIStreamItemView's clip title in this Text, and follows OnClipChanged while
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIClipName : MonoBehaviour
{
  private void OnEnable()
  {
    var parent = GetComponentInParent<UIStreamItemView>();

    Set(parent.Clip?.title);

    parent.OnClipChanged.AddListener(OnClipChanged);
  }

  private void OnDisable()
  {
    // Null-conditional, so disabling without that parent does nothing.
    GetComponentInParent<UIStreamItemView>()?.OnClipChanged.RemoveListener(OnClipChanged);
  }

  private void OnClipChanged(Clip c)
  {
    Set(c.title);
  }

  private void Set(string title)
  {
    GetComponent<Text>().text = title;
  }
}
