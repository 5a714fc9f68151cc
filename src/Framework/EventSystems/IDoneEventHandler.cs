/*
 * A view that is done.
 */
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IDoneEventHandler : IEventSystemHandler
    {
        void OnDone(WDBaseEventData data);
    }
}
