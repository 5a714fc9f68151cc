/*
 * Fills a fixed list of clip result items from an array. Start records the scroll content's
 * position, and each Set returns the content there before refilling.
 */
using System.Collections.Generic;
using System.Linq;
using Framework.UI;
using Newtonsoft.Json.Linq;
using Welratra.Model.Stream;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI
{
	public class UIWelratraSearchClipView : UIView
	{
		public ScrollRect m_ScrollRect;
        public List<UIWelratraSearchClipItem> m_items;

        private Vector2 m_original_position;

		/// <summary>
		/// Every item is hidden and renamed "None" first, so results from a previous call never
		/// linger. Then the first clips, up to the item count, fill items in order; with 12 clips
		/// and 10 items, 10 are shown and 2 dropped.
		/// </summary>
		public void Set(Clip[] clips)
		{
            m_ScrollRect.content.anchoredPosition = m_original_position;
            m_items.ForEach(x =>
            {
                x.gameObject.SetActive(false);
                x.gameObject.name = "None";
            });

            int idx = 0;
            clips.Take(m_items.Count).ToList().ForEach(y => 
            {
                m_items[idx].gameObject.SetActive(true);
                m_items[idx].gameObject.name = y.title;
                m_items[idx].Init(y);
                idx++;
            });

            Debug.Log("UIWelratraSearchClipView:  set " + idx);
        }

        /// <summary>
        /// The scroll position captured here is the one each Set restores.
        /// </summary>
        protected override void Start()
        {
            m_original_position = m_ScrollRect.content.anchoredPosition;
        }
    }
}
