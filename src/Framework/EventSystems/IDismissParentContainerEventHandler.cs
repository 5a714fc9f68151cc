/*
 * A container that is to go away with its last child.
 */
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IDismissParentContainerEventHandler : IEventSystemHandler
    {
        void OnDismissParentContainer(WDBaseEventData data);
    }
}
