/*
 * Event data of a tuner: the item it selected or submitted.
 */
using UnityEngine;

namespace Framework.EventSystems
{
    public class UITunableEventData : WDBaseEventData
    {
        public UITunableEventData(GameObject sender, MonoBehaviour item) : base(sender)
        {
            Item = item;
        }

        public MonoBehaviour Item { get; private set; }
    }
}
