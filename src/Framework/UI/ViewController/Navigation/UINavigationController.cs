/*
 * A container controller that keeps its presented children on a stack. Setting PresentedView to a
 * controller pushes it, setting it to null pops the top, and Current peeks at the top. Push and
 * Show only send the container's add-child request; the stack itself changes only through
 * PresentedView and Dismiss. Pop asks the top controller to dismiss itself, and the event
 * interface maps back navigation and push requests onto Pop and Push.
 */
using Framework.EventSystems;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.UI.ViewController.Navigation
{
    public interface INavigationEventHandler : IEventSystemHandler
    {
        void OnNavigateBack(WDBaseEventData data);
        void OnPushToStack(UIViewController vc);
    }
}

namespace Framework.UI
{
    public class UINavigationController : UIContainerController, Framework.UI.ViewController.Navigation.INavigationEventHandler
    {
        [SerializeField]
        private UIViewController m_RootViewController;

        [SerializeField]
        private bool m_DismissSelfIfPopOnLastItem;

        private Stack<UIViewController> _stack = new Stack<UIViewController>();

        public UIViewController Current
        {
            get
            {
                if(_stack.Count <= 0)
                {
                    return null;
                }
                return _stack.Peek();
            }
        }

        public override void Show(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue, UIPresentationStyle style = UIPresentationStyle.None)
        {
            Push(vc, transition, style);
        }

        public void Push(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue, UIPresentationStyle style = UIPresentationStyle.None)
        {
            // Contains checks for this same controller, so it cannot be pushed again while it is
            // on the stack.
            if (_stack.Contains(vc))
            {
                throw new System.ArgumentException("UINavigationController: Cannot re-add vc that is already part of the stack");
            }
            
            AddChild(vc, transition, style);
        }

        public void PopTo(UIViewController vc, UITransitionStyle transition = UITransitionStyle.UseEditorValue)
        {
            if (vc == null)
            {
                throw new ArgumentNullException("UINavigationController: vc cannot be null");
            }

            if (vc != null && !_stack.Contains(vc))
            {
                throw new System.ArgumentException("UINavigationController: Cannot pop to vc, " + vc.gameObject.name + " does not exist in stack");
            }

            // Only the first pop uses the requested transition and the rest pass None. For
            // example, popping to the bottom of a stack of three makes two Pop calls. The loop
            // relies on each Pop removing the top entry before Current is read again.
            bool first = true;
            while (Current != vc)
            {
                Pop(first ? transition : UITransitionStyle.None);
                first = false;
            }
        }

        public void Pop(UITransitionStyle transition = UITransitionStyle.UseEditorValue)
        {
            // With one or zero entries the last controller stays; the navigation controller
            // dismisses itself only when m_DismissSelfIfPopOnLastItem is set.
            if (_stack.Count > 1)
            {
                Current.Dismiss(transition);
            }
            else
            {
                if (m_DismissSelfIfPopOnLastItem)
                {
                    Dismiss(transition);
                }
            }
        }

        public override void OnViewWillAppear()
        {
            // Show goes through Push, which throws if the root controller is still on the stack
            // when the view appears again.
            if(m_RootViewController != null)
            {
                Show(m_RootViewController);
            }
        }

        public override void Dismiss(UITransitionStyle transition = UITransitionStyle.UseEditorValue)
        {
            // Emptying the stack first lets a later OnViewWillAppear push the root controller
            // again without Push rejecting it.
            _stack.Clear(); // Clear stack
            base.Dismiss(transition);
        }

        protected override UIViewController PresentedView
        {
            get
            {
                return Current;
            }
            set
            {
                // A null assignment means the top child has left: pop it, and do nothing if the
                // stack is already empty.
                if(value != null)
                {
                    _stack.Push(value);
                    Debug.Log("UINavigationController: Child pushed to stack, " + value.gameObject.name);
                }
                else
                {
                    if(_stack.Count > 0)
                    {
                        Debug.Log("UINavigationController: Child Popped " + Current.gameObject.name);
                        _stack.Pop();
                    }
                }
            }
        }

        public void OnNavigateBack(WDBaseEventData data)
        {
            // Back navigation uses the editor transition and follows the last-item rule in Pop.
            Pop();
        }

        public void OnPushToStack(UIViewController vc)
        {
            Push(vc);
        }
    }
}
