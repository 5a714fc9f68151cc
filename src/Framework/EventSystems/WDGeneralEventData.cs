/*
 * Event data that carries one value of any type.
 */
using UnityEngine;

namespace Framework.EventSystems
{
    public class WDGeneralEventData<T> : WDBaseEventData
    {
        public WDGeneralEventData(GameObject sender, T data) : base(sender)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
