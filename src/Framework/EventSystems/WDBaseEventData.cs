/*
 * Event data of the framework's own events: the object that sent the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public class WDBaseEventData : BaseEventData
    {
        public WDBaseEventData(GameObject sender) : base(EventSystem.current)
        {
            this.sender = sender;
        }

        public GameObject sender { get; private set; }
    }
}
