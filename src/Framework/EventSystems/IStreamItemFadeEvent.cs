/*
 * A stream item fading its controls.
 */
using UnityEngine.EventSystems;

namespace Framework.EventSystems
{
    public interface IStreamItemFadeEvent : IEventSystemHandler
    {
        void OnStreamItemFade(bool fadeOut, bool animate);
    }
}
