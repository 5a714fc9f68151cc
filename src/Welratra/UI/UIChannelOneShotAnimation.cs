/*
 * Shows the current tunable's icon as a one-shot effect each time the object is enabled. The
 * inherited loader fetches the icon under the cache key "branch/" plus the branch id, and routes
 * the texture to OnImageFetch. That handler fits the image into a 250-unit box by its aspect
 * ratio, makes it opaque, then over 1.5 seconds grows it threefold while fading it out, and fires
 * OnComplete when the fade ends.
 */
using DG.Tweening;
using Welratra.Model.Stream;
using Norvanor.UI;

namespace Welratra.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class UIChannelOneShotAnimation : UIURLImage
    {
        [SerializeField]
        private UnityEvent OnComplete;

        void OnEnable()
        {
            var _tunable = SessionManager.Instance.CurrentSession.Stream.CurrentTunable;

            PlayOneShot(_tunable);
        }


        public void PlayOneShot(Tunable? tunable)
        {
            OnImageReady = OnImageFetch;// set for everytime tunable changes, its for this.oneshot only so it should be fine
            LoadImage(tunable?.icon, "branch/" + tunable?.branchId, false);
		}

        /// <summary>
        /// A null texture returns early, so no tween runs and OnComplete is never invoked for that
        /// attempt.
        /// </summary>
        private void OnImageFetch(Texture2D texture)
        {
            if (texture == null)
            {
                return;
            }

            GetComponent<RawImage>().texture = texture;

            var _color = GetComponent<RawImage>().color;
            _color.a = 1f;
            GetComponent<RawImage>().color = _color;

            var _texture_aspect = (float)texture.width / texture.height;

            var _set_width_aspect = 250f; // size delta
            // The longer side is set to 250 and the other side scales by the aspect ratio: a
            // 500x250 texture (aspect 2) gets 250x125, and a 250x500 texture (aspect 0.5) gets
            // 125x250.
            var _set_size = _texture_aspect < 1 ? new Vector2(_set_width_aspect * _texture_aspect, _set_width_aspect) : new Vector2(_set_width_aspect, _set_width_aspect / _texture_aspect);

            GetComponent<RectTransform>().sizeDelta = _set_size;

            GetComponent<RectTransform>().DOSizeDelta(_set_size * 3f, 1.5f);

            GetComponent<RawImage>().DOFade(0, 1.5f)
               .onComplete = () => { OnComplete?.Invoke(); };
            
        }
    }
}
