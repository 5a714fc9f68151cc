/*
 * An action, named by its id, sent by a button or a view.
 */
using Framework.EventSystems;
using UnityEngine.EventSystems;

namespace Framework.UI
{
    public interface IActionWithIDEventHandler : IEventSystemHandler
    {
        void OnActionWithID(string id, WDBaseEventData data);
    }
}
