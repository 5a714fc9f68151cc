/*
 * An item of a tuner (UITunableView): selecting it makes it the tuner's current item, tapping or submitting it
 * submits it.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Framework.UI
{
    public class UITunableItemView : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public int Index { get; internal set; } = -1;

        internal UITunableView Tuner { get; set; }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            Tuner?.SelectItem(Index, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                Tuner?.Submit(this);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Tuner?.Submit(this);
        }
    }
}
