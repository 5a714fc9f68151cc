/*
 * A tap on a view.
 */
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface ITapEventHandler : IEventSystemHandler
    {
        void OnTap(WDPointerEventData data);
    }
}
