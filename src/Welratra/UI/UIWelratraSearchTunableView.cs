/*
 * Fills a fixed list of tunable result items from an array, mirroring the clip result view. Start
 * records the scroll content's position, and each Set returns the content there before refilling.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Framework.UI;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Welratra.Model.Stream;

	public class UIWelratraSearchTunableView : UIView
	{
		public ScrollRect m_ScrollRect;
        public List<UIWelratraSearchTunableItem> m_items;

        private Vector2 m_original_position;

		/// <summary>
		/// Every item is hidden and renamed "None" before the first tunables, up to the item count,
		/// fill items in order. Surplus tunables are dropped; with 3 tunables and 8 items, 5 items
		/// stay hidden.
		/// </summary>
		public void Set(Tunable[] tunables)
		{
            m_ScrollRect.content.anchoredPosition = m_original_position;
            m_items.ForEach(x =>
            {
                x.gameObject.SetActive(false);
                x.gameObject.name = "None";
            });

            int idx = 0;
            tunables.Take(m_items.Count).ToList().ForEach(y => 
            {
                m_items[idx].gameObject.SetActive(true);
                m_items[idx].gameObject.name = y.title;
                m_items[idx].Init(y);
                idx++;
            });

            Debug.Log("UIWelratraSearchPublisherView:  set " + idx);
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
