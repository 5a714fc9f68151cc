using UnityEngine;
using UnityEngine.UI;

public class UIClipUrl : MonoBehaviour
{
  private void OnEnable()
  {
    var parent = GetComponentInParent<UIStreamItemView>();

    parent.OnClipChanged.AddListener((Clip c) => { Set(c.clip); });

    Set(parent.Clip.clip);
  }

  private void Set(string title)
  {
    GetComponent<Text>().text = title;
  }
}
