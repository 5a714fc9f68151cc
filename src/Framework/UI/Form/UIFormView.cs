/*
 * A view of form fields: a field's change is sent as a value change, the Submit button (or a submit on the form)
 * sends every field's value by key, and the Done button sends Done; all up the responder chain.
 */
using System.Collections.Generic;
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Framework.UI.Form
{
    public class UIFormView : UIView, ISubmitHandler
    {
        [SerializeField]
        private Button m_Submit;
        [SerializeField]
        private Button m_Done;

        public override void Awake()
        {
            base.Awake();
            if (m_Submit != null)
            {
                m_Submit.onClick.AddListener(Submit);
            }
            if (m_Done != null)
            {
                m_Done.onClick.AddListener(Done);
            }
        }

        public UIFormField Get(string key)
        {
            foreach (UIFormField field in GetComponentsInChildren<UIFormField>(true))
            {
                if (field.Key == key)
                {
                    return field;
                }
            }
            return null;
        }

        public void Submit()
        {
            var values = new Dictionary<string, object>();
            foreach (UIFormField field in GetComponentsInChildren<UIFormField>(true))
            {
                values[field.Key] = field.Value;
            }
            var data = new FormEventData(gameObject, null, values);
            FireEvent<ISubmitHandler>(data, (x, y) => x.OnSubmit(data));
        }

        public void Done()
        {
            var data = new WDBaseEventData(gameObject);
            FireEvent<IDoneEventHandler>(data, (x, y) => x.OnDone(data));
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // the form's own submit passes by here on its way up
            if (!(eventData is WDBaseEventData))
            {
                Submit();
            }
        }

        internal void OnFieldChanged(UIFormField field)
        {
            var data = new FormEventData(gameObject, field.Key, field.Value);
            FireEvent<IValueChangeEventHandler>(data, (x, y) => x.OnValueChanged(data));
        }
    }
}
