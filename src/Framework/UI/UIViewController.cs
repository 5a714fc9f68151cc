/*
 * A view controller that owns a RootView and sits in a responder chain whose next link is its
 * presenting controller or, failing that, its window. It does not present or dismiss directly: it
 * sends IPresentVCEventHandler events up that chain for a handler to carry out. Setting a parent
 * link also reparents the transform. Empty virtual hooks let subclasses react to appear, dismiss
 * and move steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Responders;
using Framework.EventSystems;

namespace Framework.UI
{
    public class UIViewController : MonoBehaviour, IResponder, ICloseEventHandler
    {
        public const bool  LOG_VERBOSE = false;

        /// <summary>
        /// Must be assigned before Awake, which makes this controller its responder.
        /// </summary>
        public UIView RootView;

        UIWindow _ParentWindow;
        UIViewController _ParentViewController;

        #region IResponderAPI
        public IResponder Super
        {
            get
            {
                IResponder responder = ParentViewController;
                // The presenting controller wins over the window; with neither set, Super is null.
                return responder != null ? responder : _ParentWindow;
            }
        }
        #endregion
        #region ControllerAPI
        public UIViewController ParentViewController { get { return _ParentViewController; } }

        public virtual void Show(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue, UIPresentationStyle style = UIPresentationStyle.None)
        {
            PresentAsModal(vc, transition, style);
        }

        public void PresentAsModal(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue, UIPresentationStyle style = UIPresentationStyle.None)
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            SendEventViaResponderChain<IPresentVCEventHandler>(data, (x,y)=> { 
                x.OnPresentViewController(vc, this, style, transition);
            });
        }

        public void DismissPresented(UITransitionStyle transition = UITransitionStyle.UseEditorValue)
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            SendEventViaResponderChain<IPresentVCEventHandler>(data, (x, y) => {
                // PresentedView is read when the handler runs this delegate, not when
                // DismissPresented is called.
                x.OnDismissViewController(PresentedView, this, transition);
            });
        }

        /// <summary>
        /// Asks the presenting controller to dismiss what it presents; with no parent controller,
        /// nothing happens.
        /// </summary>
        public virtual void Dismiss(UITransitionStyle transition = UITransitionStyle.UseEditorValue)
        {
            ParentViewController?.DismissPresented(transition);
        }

        public void OnClose(WDBaseEventData data)
        {
            Dismiss(UITransitionStyle.UseEditorValue);
        }

        /// <summary>
        /// Virtual so a container can keep presented children its own way, as
        /// UINavigationController does with its stack.
        /// </summary>
        protected virtual UIViewController PresentedView { get; set; }

        public virtual void ChildWillShow(UIViewController child)
        {
        }

        public virtual void ChildDidShow(UIViewController child)
        {
        }

        public virtual void ChildWillDismiss(UIViewController child)
        {
        }

        public virtual void ChildDidDismiss(UIViewController child)
        {
        }

        public virtual void OnViewDidAppear()
        {
        }

        public virtual void OnViewDidDisappear()
        {
        }

        public virtual void OnViewWillAppear()
        {
        }

        public virtual void OnViewWillDisappear()
        {
        }

        public virtual void WillMove(UIViewController toParent)
        {
        }

        public virtual void DidMove(UIViewController toParent)
        {
        }

        protected virtual void Awake()
        {
            RootView.SetSuperResponder(this);
        }

        internal void SetParentWindow(UIWindow window)
        {
            _ParentWindow = window;
            // Passing null clears the window and moves the transform to the scene root.
            transform.SetParent(_ParentWindow?.transform);
        }

        internal void SetPresentingParent(UIViewController vc)
        {
            _ParentViewController = vc;
            transform.SetParent(_ParentViewController?.transform);
        }

        internal void SetPresented(UIViewController vc)
        {
            PresentedView = vc;
        }

        protected void SendEventViaResponderChain<T>(Framework.EventSystems.WDBaseEventData data, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            // Starting at Super sends the request first to the parent controller or window, not to
            // this controller.
            Framework.EventSystems.WDExecuteEvents.ExecuteHierarchy(Super, data, functor);
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so Time.timeScale stretches or pauses the wait.
        /// </summary>
        protected IEnumerator WaitAndDo(float sec, System.Action callback)
        {
            yield return new WaitForSeconds(sec);
            callback?.Invoke();
        }
        #endregion

    }
}
