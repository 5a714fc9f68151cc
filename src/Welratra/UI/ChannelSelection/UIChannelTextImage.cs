/*
 * Shows a channel's text image, using the same flow as the channel icon. When enabled, it gets the
 * Tunable from the nearest IChannelTunableItem parent and loads its textimg URL with a name built
 * from the branch id. When the texture arrives, it is fitted inside a square of imageSize units
 * with its aspect ratio kept.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;
using Welratra.UI.Channel;

namespace Welratra.UI.ChannelSelection {
    public class UIChannelTextImage : UIURLImage
    {
        /// <summary>
        /// Length, in rect units, given to the longer side of the fitted image.
        /// </summary>
        [Header("Parameters")]
        [SerializeField] private float imageSize = 562.0f;

        protected void OnEnable()
        {
            var tunableItem = GetComponentInParent<IChannelTunableItem>();
            var tunable = tunableItem.Tunable;            

            SetTunable(tunable);
        }

        public void SetTunable(Tunable tunable)
        {
            OnImageReady += OnImageUpdate;
            LoadImage(tunable.textimg, "branchtextimage/" + tunable.branchId);
        }

        void OnImageUpdate(Texture2D texture)
        {
            if (texture == null)
            {
                // With no texture, the image is made fully transparent instead of showing stale
                // content.
                GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);
                return;
            }

            GetComponent<RawImage>().texture = texture;
            GetComponent<RawImage>().color = Color.white;

            // With the default 562, a 1124x562 texture (ar 2) becomes 562 by 281, and a 281x562
            // texture (ar 0.5) becomes 281 by 562.
            var ar = texture.width / (float)texture.height;
            Vector2 size;
            // make sure both logos fit in the available space
            if (ar < 1)
            {
                size = new Vector2(imageSize * ar, imageSize);
            }
            else
            {
                size = new Vector2(imageSize, imageSize / ar);
            }
                
            GetComponent<RectTransform>().sizeDelta = size;
        }
    }
}
