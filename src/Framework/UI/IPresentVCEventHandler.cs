/*
 * Presenting, adding to a container and dismissing view controllers; the window handles it.
 */
using UnityEngine.EventSystems;

namespace Framework.UI
{
    public interface IPresentVCEventHandler : IEventSystemHandler
    {
        void OnPresentViewController(UIViewController vc, UIViewController presenter, UIPresentationStyle style, UITransitionStyle transition);
        void OnDismissViewController(UIViewController presented, UIViewController presenter, UITransitionStyle transition);
        void OnAddChildViewController(UIViewController vc, UIContainerController container, UIPresentationStyle style, UITransitionStyle transition);
    }
}
