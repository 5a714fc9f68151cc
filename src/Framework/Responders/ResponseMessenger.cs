/*
 * Base of the components that answer an event they receive by sending a response on up the responder chain.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.Responders
{
    public class ResponseMessenger : MonoBehaviour
    {
        protected void SendResponse<T>(WDBaseEventData data, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            WDExecuteEvents.Execute(WDExecuteEvents.Next(gameObject), data, functor);
        }
    }
}
