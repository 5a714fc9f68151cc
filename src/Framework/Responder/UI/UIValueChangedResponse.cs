/*
 * Handles value-change events by passing each one on through SendResponse to
 * IValueChangeEventHandler listeners, calling their OnValueChanged with the same event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Framework.Responders;
using Framework.EventSystems;
using Framework.UI;

namespace Framework.Responder.UI
{
    /// <summary>
    /// UI value change responder, take the responsibility to response the value change event handler.
    /// </summary>
    public class UIValueChangedResponse : ResponseMessenger, IValueChangeEventHandler
    {
        public void OnValueChanged(WDBaseEventData data)
        {
            SendResponse<IValueChangeEventHandler>(data, (x,y) =>
            {
                x.OnValueChanged(data);
            });
        }
    }
}
