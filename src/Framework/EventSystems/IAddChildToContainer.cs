/*
 * A view controller to add to a container.
 */
using Framework.UI;
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IAddChildToContainer : IEventSystemHandler
    {
        void OnAddChildViewController(BaseEventData data, UIViewController vc);
    }
}
