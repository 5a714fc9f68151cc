/*
 * Shows one tunable search result: Init loads the tunable's icon under the key "thumbs/" plus its
 * branch id, shows its title and remembers the tunable. A tap sends a
 * WelratraEventPublisherSelected carrying that tunable to the ISubmitHandler targets reached by
 * FireEvent.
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
	public class UIWelratraSearchTunableItem : UIView,
        ITapEventHandler
    {
		public Norvanor.UI.UIURLImage Thumbnail;
        public Text Text;

        private Tunable m_current;
        public void Init(Tunable t)
        {
            Thumbnail.LoadImage(t.icon, "thumbs/" + t.branchId, false);
            Text.text = t.title;
            m_current = t;
        }

        public class WelratraEventPublisherSelected: WDGeneralEventData<Tunable>
        {
            public WelratraEventPublisherSelected(GameObject sender, Tunable data) : base(sender, data)
            {
            }
        }

        /// <summary>
        /// Sends whichever tunable the last Init stored, wrapped in the publisher-selected event
        /// type so receivers can tell it from a clip choice.
        /// </summary>
        public void OnTap(WDPointerEventData eventData)
        {
            var _eventData = new WelratraEventPublisherSelected(gameObject, m_current);

            this.FireEvent<ISubmitHandler>(_eventData,
                (x, y) =>
                {
                    x.OnSubmit(_eventData);
                });
        }
    }
}
