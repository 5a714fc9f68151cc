/*
 * A view asking to be closed.
 */
using Framework.EventSystems;
using UnityEngine.EventSystems;

namespace Framework.Responders
{
    public interface ICloseEventHandler : IEventSystemHandler
    {
        void OnClose(WDBaseEventData data);
    }
}
