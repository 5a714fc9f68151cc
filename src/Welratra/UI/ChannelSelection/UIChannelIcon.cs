/*
 * Shows a channel's icon. When enabled, it takes the Tunable from the nearest IChannelTunableItem
 * among its parents and asks the URL image base to load the icon, with a name built from the
 * branch id. When the image is ready, it is resized to fit inside a 180-unit square while keeping
 * its aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;
using Welratra.UI.Channel;

namespace Welratra.UI.ChannelSelection {
    public class UIChannelIcon : UIURLImage
    {
        protected void OnEnable()
        {
            var tunableItem = GetComponentInParent<IChannelTunableItem>();
            var tunable = tunableItem.Tunable;

            SetTunable(tunable);
        }

        void SetTunable(Tunable tunable)
        {
            OnImageReady += OnImageUpdate;
            LoadImage(tunable.icon, "branch/" + tunable.branchId);
        }

        void OnImageUpdate(Texture2D texture)
        {
            // A null texture hides the image by making it fully transparent instead of leaving an
            // old or blank texture visible.
            if (texture == null) {
                GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);
                return;
            }

            GetComponent<RawImage>().texture = texture;
            GetComponent<RawImage>().color = Color.white;

            // The aspect ratio decides which side gets the full 180. A 360x180 texture gives ar 2
            // and a size of (180, 90). A 90x180 texture gives ar 0.5 and a size of (90, 180).
            var ar = texture.width / (float)texture.height;
            var size = 180f;
            Vector2 sizeDelta;
            // make sure both logos fit in the available space
            if (ar < 1)
                sizeDelta = new Vector2(size * ar, size);
            else
                sizeDelta = new Vector2(size, size / ar);

            GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }
    }
}
