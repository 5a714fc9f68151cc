/*
 * Search results view. It hides both result lists at Start and subscribes to the search model's
 * find responses while enabled. Each response shows the clip and show lists only when they have
 * entries, then passes the arrays to them.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI
{
    public class UIWelratraSearchView : Framework.UI.UIView
    {
        public UIWelratraSearchClipView m_UIClipResults;
        public UIWelratraSearchTunableView m_UIShowsResults;

        protected override void Start()
        {
            m_UIClipResults.gameObject.SetActive(false);
            m_UIShowsResults.gameObject.SetActive(false);
        }

        protected override void OnViewEnabled()
        {
            var searchModel = Singleton<Models>.Instance.SearchModel;
            searchModel.OnFindResponse += OnFindResponse;
        }

        /// <summary>
        /// The null check skips unsubscribing when the Models singleton no longer exists, so
        /// disabling does not dereference it.
        /// </summary>
        protected override void OnViewDisabled()
        {
            if (Singleton<Models>.Instance != null) {
                var searchModel = Singleton<Models>.Instance.SearchModel;
                searchModel.OnFindResponse -= OnFindResponse;
            }
        }
        void OnFindResponse(Clip[] clips, Tunable[] shows)
        {
            // Visibility comes from the array lengths, and both lists still receive their arrays,
            // including empty ones.
            m_UIClipResults.gameObject.SetActive(clips.Length != 0);
            m_UIShowsResults.gameObject.SetActive(shows.Length != 0);

            m_UIClipResults.Set(clips);
            m_UIShowsResults.Set(shows);
        }
    }
}
