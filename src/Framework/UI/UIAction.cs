/*
 * A button that sends its action id up the responder chain when it is tapped or submitted.
 */
using Framework.EventSystems;
using Framework.Interaction;
using UnityEngine.EventSystems;

namespace Framework.UI
{
    public class UIAction : UIView, ITapEventHandler, ISubmitHandler
    {
        public string Id;

        internal override void OnEnable()
        {
            if (GetComponent<UITap>() == null)
            {
                gameObject.AddComponent<UITap>();
            }
            base.OnEnable();
        }

        public void OnTap(WDPointerEventData data)
        {
            Send();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // a submit of the framework's own passing up from a child is not this button's
            if (!(eventData is WDBaseEventData))
            {
                Send();
            }
        }

        private void Send()
        {
            var data = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(data, (x, y) => x.OnActionWithID(Id, data));
        }
    }
}
