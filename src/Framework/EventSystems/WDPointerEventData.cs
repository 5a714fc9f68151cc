/*
 * Event data of a tap or a flick.
 */
using UnityEngine;

namespace Framework.EventSystems
{
    public class WDPointerEventData : WDBaseEventData
    {
        public WDPointerEventData(GameObject sender) : base(sender)
        {
        }
    }
}
