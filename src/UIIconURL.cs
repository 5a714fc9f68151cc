/*
 * Shows the icon of the clip held by the parent stream item view and reloads it whenever that
 * view's clip changes. Once a texture arrives, it resizes the RectTransform to keep the texture's
 * aspect ratio within the size the object had at Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

[RequireComponent(typeof(RawImage))]
public class UIIconURL : UIURLImage
{
    /// <summary>
    /// Original box size. Every fit starts from it, so repeated resizes do not keep shrinking the
    /// icon.
    /// </summary>
    private Vector2 m_Size;

    private void Awake()
    {
        m_Size = GetComponent<RectTransform>().sizeDelta;
        OnImageReady += OnGetImage;
    }

    private void OnDestroy()
    {
        OnImageReady -= OnGetImage;
    }

    /// <summary>
    /// Loads the current clip at once and then follows changes; this expects a UIStreamItemView
    /// above this object.
    /// </summary>
    private void OnEnable()
    {
        var holder = GetComponentInParent<UIStreamItemView>();
        OnClipChange(holder.Clip);
        holder.OnClipChanged.AddListener(OnClipChange);
        FixAspectRatio();
    }

    private void OnDisable()
    {
        var holder = GetComponentInParent<UIStreamItemView>();
        holder?.OnClipChanged.RemoveListener(OnClipChange);
    }

    private void OnClipChange(Clip c)
    {
        // The image is cached under "icons/" plus the clip id.
        LoadImage(c?.overlay?.infobar?.icon, "icons/" + c?.id, false);
    }

    private void OnGetImage(Texture2D texture)
    {
        GetComponent<RawImage>().texture = texture;
        FixAspectRatio();
    }

    private void FixAspectRatio()
    {
        if (GetComponent<RawImage>().texture == null)
        {
            return;
        }

        // Fits the texture inside the original box. For a 100x100 box, a 200x100 texture (ratio 2)
        // gives 100x50, and a 50x100 texture (ratio 0.5) gives 50x100.
        float ratio = (float) GetComponent<RawImage>().texture.width / GetComponent<RawImage>().texture.height;
        var size = m_Size;
        if (ratio > 1f)
        {
            size = new Vector2(size.x, size.y / ratio);
        }
        else
        {
            size = new Vector2(size.x * ratio, size.y);
        }

        GetComponent<RectTransform>().sizeDelta = size;
    }
}
