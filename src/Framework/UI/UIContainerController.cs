/*
 * A view controller that adopts each child UIViewController found under it at Awake as its
 * presented child. It also turns add-child requests into events sent up the responder chain, and
 * dismisses itself when asked to dismiss its parent container.
 */
using Framework.EventSystems;
using UnityEngine.EventSystems;

namespace Framework.UI
{
    public class UIContainerController : UIViewController, IDismissParentContainerEventHandler, IAddChildToContainer
    {
        protected override void Awake()
        {
            base.Awake();
            // GetComponentsInChildren includes this object's own controller, hence the skip. Each
            // other child is detached from any window and reparented to this controller, with
            // WillMove and DidMove around the change.
            System.Array.ForEach(GetComponentsInChildren<UIViewController>(), vc => {
                if(vc == this)
                {
                    return;
                }
                vc.SetParentWindow(null);
                vc.WillMove(this);
                vc.SetPresentingParent(this);
                SetPresented(vc); 
                vc.DidMove(this);
            });
        }
        
        protected virtual void AddChild(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue, UIPresentationStyle style = UIPresentationStyle.None)
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            // The request starts at Super, so a parent controller or window carries out the add,
            // not this container.
            SendEventViaResponderChain<IPresentVCEventHandler>(data, (x, y) => {
                x.OnAddChildViewController(vc, this, style, transition);
            });
        }

        public void OnDismissParentContainer(WDBaseEventData data)
        {
            Dismiss(UITransitionStyle.UseEditorValue);
        }

        public void OnAddChildViewController(BaseEventData data, UIViewController vc)
        {
            AddChild(vc);
        }
    }
}
