/*
 * Shows the provider icon of the parent UIStreamItemView's current clip and, on tap, opens a
 * native dialog with the provider action's title and url. It follows OnClipChanged while enabled,
 * loads the icon through UIURLImage, and shows the RawImage once loading reports back.
 */
using Welratra.UI.Native;
using Norvanor.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIProviderIcon : MonoBehaviour
{
    private UIURLImage image;
    private Button button;
    private Clip currentClip;

    /// <summary>
    /// Cached in Awake so that OnEnable and OnDisable can use them.
    /// </summary>
    private void Awake()
    {
        image = GetComponent<UIURLImage>();
        button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        var parent = GetComponentInParent<UIStreamItemView>();
        parent.OnClipChanged.AddListener(OnClipChanged);
        OnClipChanged(parent.Clip);

        button.onClick.AddListener(OnButtonClicked);
    }

    private void OnDisable()
    {
        if (GetComponentInParent<UIStreamItemView>() != null)
        {
            GetComponentInParent<UIStreamItemView>().OnClipChanged.RemoveListener(OnClipChanged);
        }
        button.onClick.RemoveListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        // Rich text with a bold title, then a smaller line; it relies on currentClip having a
        // providerAction.
        var contents = "<b>" + currentClip.providerAction.title + "</b>" + "\n<size=40>Tap Continue to leave Welratra.</size>";
        SimpleSingleton<NativeUIModel>.Instance.ConfigureDialogBox(contents, currentClip.providerAction.url);
    }

    private void OnClipChanged(Clip clip)
    {
        currentClip = clip;
        // Without a provider action, the icon is hidden and no image is requested.
        if (clip == null || clip.providerAction == null)
        {
            image.GetComponent<RawImage>().enabled = false;
            return;
        }

        image.OnImageReady += OnImageReady;
        image.LoadImage(clip.providerAction.imageURL, null, false);
    }

    private void OnImageReady(Texture2D texture)
    {
        var rawImage = image.GetComponent<RawImage>();
        rawImage.enabled = true;
        rawImage.texture = texture;

        // The RawImage is shown even for a null texture, but the aspect is fixed only for a real
        // one.
        if (texture != null)
            UIUtils.FixAspectRatio(rawImage.rectTransform, texture.width, texture.height);
    }
}
