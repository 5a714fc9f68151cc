/*
 * Shows one clip search result: Init loads the clip's thumbnail under the key "thumbs/" plus the
 * clip id, shows its title and remembers the clip. A tap sends a WelratraEventClipSelected
 * carrying that clip to the ISubmitHandler targets reached by FireEvent, so a receiver can tell a
 * clip choice from a tunable choice by the event type.
 */
using Framework;
using Framework.EventSystems;
using Framework.UI;
using Welratra.Model.Stream;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Welratra.UI
{
	public class UIWelratraSearchClipItem : UIView,
        ITapEventHandler
    {
		public Norvanor.UI.UIURLImage Thumbnail;
        public Text Text;

        private Clip m_current;
        public void Init(Clip c)
        {
            Thumbnail.LoadImage(c.thumbnailURL, "thumbs/" + c.id, false);
            Text.text = c.title;
            m_current = c;
        }

        public class WelratraEventClipSelected: WDGeneralEventData<Clip>
        {
            public WelratraEventClipSelected(GameObject sender, Clip data) : base(sender, data)
            {
            }
        }

        /// <summary>
        /// Sends whichever clip the last Init stored.
        /// </summary>
        public void OnTap(WDPointerEventData data)
        {
            var _eventData = new WelratraEventClipSelected(gameObject, m_current);

            this.FireEvent<ISubmitHandler>(_eventData,
                (x, y) =>
                {
                    x.OnSubmit(_eventData);
                });
        }
    }
}
