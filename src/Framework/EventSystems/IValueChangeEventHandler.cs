/*
 * A value that a view changed.
 */
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IValueChangeEventHandler : IEventSystemHandler
    {
        void OnValueChanged(WDBaseEventData data);
    }
}
