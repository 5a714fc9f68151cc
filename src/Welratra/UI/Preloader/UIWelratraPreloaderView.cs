/*
 * Drives the preloader screen's visuals. On Start it writes the app version and device model,
 * starts an endless spinner rotation and subscribes to three events on PreloaderModel.Instance.
 * The scene-loaded event fades the spinner image out over the given duration. The logo event shows
 * the downloaded texture fitted inside its parent and then slowly scales it up. The
 * technical-error event swaps which of the two texts is visible.
 */
using DG.Tweening;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Welratra.UI.Preloader
{
    public class UIWelratraPreloaderView : MonoBehaviour
    {

        [Header("Parameters")]
        [SerializeField]
        private int rotationDuration;

        [Header("Links")]
        [SerializeField]
        private RawImage logoImage;
        [SerializeField]
        private Transform spinnerTransform;

        [Space]
        [SerializeField]
        private Text versionText;
        [SerializeField]
        private Text infoText;

        private void Start()
        {
            versionText.text = $"<b>v{Application.version}</b> - {SystemInfo.deviceModel}";
            // Rotating by -360 with FastBeyond360 turns a full clockwise circle per loop; -1 loops
            // repeats forever, and Incremental adds another -360 each loop instead of snapping
            // back.
            spinnerTransform.DOLocalRotate(new Vector3(0f, 0f, -360f), rotationDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental);

            PreloaderModel.Instance.OnSceneLoaded += OnSceneLoaded;
            PreloaderModel.Instance.OnLogoLoaded += OnLogoLoaded;
            PreloaderModel.Instance.OnTechnicalError += OnTechnicalError;
        }

        private void OnSceneLoaded(int duration)
        {
            // DOColor tweens the whole color, so the image becomes white while its alpha goes to 0
            // over duration seconds.
            spinnerTransform.GetComponent<Image>().DOColor(new Color(1f, 1f, 1f, 0f), duration);
        }

        private void OnLogoLoaded(Texture logoTexture)
        {
            // The task is not awaited, so this handler returns at the first yield and the rest
            // runs later.
            OnLogoLoadedAsync(logoTexture);
        }

        private async Task OnLogoLoadedAsync(Texture logoTexture)
        {
            logoImage.texture = logoTexture;
            // Yielding before sizing and again before the tween spreads the steps over later
            // continuations, so the new texture and size are set before the next step reads them.
            await Task.Yield();
            // A padding of 0 lets the logo take the full parent size the aspect ratio allows.
            SizeToParent(logoImage, 0f);
            logoImage.enabled = true;
            await Task.Yield();
            logoImage.transform.DOScale(1.1f, 5f).SetEase(Ease.OutSine);
        }

        private void OnTechnicalError(bool isConnectivityError)
        {
            // True shows the info text and hides the version; false does the reverse.
            infoText.enabled = isConnectivityError;
            versionText.enabled = !isConnectivityError;
        }

        /// <summary>
        /// Fits the image inside its parent while keeping the texture's aspect ratio, and returns
        /// the resulting sizeDelta. With no texture, both sizes stay 0 and the image collapses.
        /// With no parent RectTransform, the size is left unchanged.
        /// </summary>
        private Vector2 SizeToParent(RawImage image, float padding = 0f)
        {
            float w = 0f, h = 0f;
            RectTransform componentInParent = image.transform.parent?.GetComponent<RectTransform>();
            RectTransform rectTransform = image.GetComponent<RectTransform>();
            if (image.texture != null)
            {
                if (!componentInParent)
                {
                    return rectTransform.sizeDelta;
                }
                // Padding is a fraction of the parent: 0.1 becomes a scale of 0.9.
                padding = 1f - padding;
                // For example, a 200x100 texture gives a ratio of 2.
                float ratio = (float)image.texture.width / image.texture.height;
                Rect r = new Rect(0f, 0f, componentInParent.rect.width, componentInParent.rect.height);
                // A rounded z rotation of 90 or 270 degrees means the image lies sideways.
                if (Mathf.RoundToInt(rectTransform.eulerAngles.z) % 180 == 90)
                {
                    // Invert the bounds if the image is rotated
                    r.size = new Vector2(r.height, r.width);
                }
                // Size by height first
                h = r.height * padding;
                // For example, a 300x400 parent with ratio 2 gives h = 400 and w = 800, which is
                // too wide.
                w = h * ratio;
                if (w > r.width * padding)
                { // If it doesn't fit, fallback to width;
                    // Continuing the example, w = 300 and h = 150, so the logo fills the width and
                    // keeps its 2:1 shape.
                    w = r.width * padding;
                    h = w / ratio;
                }
            }
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
            return rectTransform.sizeDelta;
        }
    }
}
