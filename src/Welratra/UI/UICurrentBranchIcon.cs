/*
 * Shows the icon of the stream's current branch in a RawImage and reloads it whenever the stream
 * branches. Enabling the component loads the current tunable's icon and subscribes to session
 * changes; each newly current session's stream then reports branch changes to SetBranch. The image
 * stays hidden while an icon loads and is revealed by OnImageFetched, which fits it into a
 * 100-unit square keeping its aspect ratio. Disabling removes both listeners.
 */
using Framework.UI;
using Welratra.Model;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI
{
    public class UICurrentBranchIcon : UIURLImage
    {
        RawImage m_RawImage;

        private void Start()
        {
            m_RawImage = GetComponent<RawImage>();
            // Hidden until a fetched texture arrives; OnImageReady is hooked once here rather than
            // on each enable.
            m_RawImage.enabled = false;

            OnImageReady += OnImageFetched;
        }

        private void OnEnable()
        {
            var tunable = SessionManager.Instance.CurrentSession?.Stream.GetCurrentTunable();

            if (tunable != null)
            {
                SetBranch(tunable);
            }

            SessionManager.Instance.AddListenerCurrentSessionChanged(CurrentSessionChanged);
        }

        private void OnDisable()
        {
            if (SessionManager.Instance != null)
            {
                SessionManager.Instance.RemoveListenerCurrentSessionChanged(CurrentSessionChanged);
                SessionManager.Instance.CurrentSession?.Stream.RemoveListenerForStreamDidBranch(SetBranch);
            }
        }

        void CurrentSessionChanged(Session session)
        {
            session?.Stream.AddListenerForStreamDidBranch(SetBranch);
        }

        void SetBranch(Tunable? tunable)
        {
            GetComponent<RawImage>().enabled = false;
            // The second argument is built from the branch id, e.g. "branch/42"; a null tunable
            // passes a null icon and "branch/".
            LoadImage(tunable?.icon, $"branch/{tunable?.branchId}", false);
        }

        void OnImageFetched(Texture2D image)
        {
            // A null texture leaves the icon hidden, as SetBranch left it.
            if (image == null)
                return;

            m_RawImage.enabled = true;
            m_RawImage.texture = image;
            var aspect = (float)image.width / image.height;
            Vector2 size;
            // The longest side becomes 100: a 200x100 image (aspect 2) gets 100x50, and a 50x100
            // image (aspect 0.5) gets 50x100.
            if (aspect < 1)
            {
                size = new Vector2(100 * aspect, 100);
            }
            else
            {
                size = new Vector2(100, 100 / aspect);
            }

            GetComponent<RectTransform>().sizeDelta = size;
        }
    }
}
