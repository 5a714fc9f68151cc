/*
 * Shows the publisher name of the enclosing stream item view's clip in this object's Text and
 * refreshes it whenever that view reports a new clip. On Android or Fire TV it also adds a
 * fixed-size layout element.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPublisherName : MonoBehaviour
{
    void Start()
    {
        if (AndroidTvChecker.IsAndroidOrFireTv())
        {
            var layout = gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = 280f;
            layout.preferredHeight = 54f;
        }
    }

    void OnEnable()
    {
        var uiStreamView = GetComponentInParent<UIStreamItemView>();
        // A missing clip or publisher yields null, which becomes the label text.
        Set(uiStreamView.Clip?.publisher?.name);
        uiStreamView.OnClipChanged.AddListener(OnClipChange);
    }

    void OnDisable()
    {
        GetComponentInParent<UIStreamItemView>()?.OnClipChanged.RemoveListener(OnClipChange);
    }

    void OnClipChange(Clip c)
    {
        Set(c.publisher?.name);
    }

    void Set(string title)
    {
        GetComponent<Text>().text = title;
    }
}
