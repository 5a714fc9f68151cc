/*
 * Sends an event up the responder chain: from the target object on to each responder's Super (an object that is no
 * responder passes it to its transform parent). Handlers on the sender's own object and on views look at the event
 * and pass it on; the first controller or window that handles it ends it. An event sent from inside a screen ends at
 * the screen's controller whether that handles it or not; a close, which asks for one thing to close, ends at its
 * first handler. A handler's exception is logged, as Unity's ExecuteEvents does.
 */
using System;
using System.Collections.Generic;
using Framework.Responders;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public static class WDExecuteEvents
    {
        public static int Execute<T>(GameObject target, WDBaseEventData data, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            int count = 0;
            bool fromScreen = data == null || data.sender == null || (data.sender.GetComponent<UIViewController>() == null && data.sender.GetComponent<UIWindow>() == null);
            while (target != null)
            {
                List<T> handlers = Handlers<T>(target);
                foreach (T handler in handlers)
                {
                    try
                    {
                        functor(handler, data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                count += handlers.Count;
                if (handlers.Count > 0 && typeof(T) == typeof(ICloseEventHandler))
                {
                    break;
                }
                if ((handlers.Count > 0 || fromScreen && target.GetComponent<UIViewController>() != null) && !PassesOn(target, data))
                {
                    break;
                }
                target = Next(target);
            }
            return count;
        }

        public static int ExecuteHierarchy<T>(IResponder start, WDBaseEventData data, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            Component component = start as Component;
            return component != null ? Execute(component.gameObject, data, functor) : 0;
        }

        internal static GameObject Next(GameObject go)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is IResponder responder)
                {
                    Component super = responder.Super as Component;
                    return super != null ? super.gameObject : null;
                }
            }
            return go.transform.parent != null ? go.transform.parent.gameObject : null;
        }

        private static bool PassesOn(GameObject go, WDBaseEventData data)
        {
            if (data != null && go == data.sender)
            {
                return true;
            }
            UIView view = go.GetComponent<UIView>();
            return view != null && go.GetComponent<UIViewController>() == null;
        }

        private static List<T> Handlers<T>(GameObject go)
        {
            List<T> handlers = new List<T>();
            if (!go.activeInHierarchy)
            {
                return handlers;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }
    }
}
