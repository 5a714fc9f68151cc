/*
 * A quick drag, with its direction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IFlickEventHandler : IEventSystemHandler
    {
        void OnFlick(Vector2 direction, WDPointerEventData data);
    }
}
