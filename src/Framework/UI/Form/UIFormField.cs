/*
 * A field of a UIFormView: its key, and the value of the Toggle (bool), Dropdown (int) or InputField (string) on
 * its object, or a plain value when it has none. Setting Value does not report a change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Framework.UI.Form
{
    public class UIFormField : MonoBehaviour
    {
        public string Key;

        /// <summary>
        /// Kept on every set, but read back only when the object has no Toggle, Dropdown or
        /// InputField.
        /// </summary>
        private object m_Value;
        /// <summary>
        /// Lets Hook run once, from Awake or the first use of Value, whichever comes first, so
        /// Value works before Awake and listeners are not added twice.
        /// </summary>
        private bool m_Hooked;
        /// <summary>
        /// True while the setter writes the control, so the change event the control raises then is
        /// not reported to the form.
        /// </summary>
        private bool m_Setting;
        private Toggle m_Toggle;
        private Dropdown m_Dropdown;
        private InputField m_Input;

        public object Value
        {
            get
            {
                Hook();
                // When several controls share the object, Toggle comes before Dropdown, and
                // Dropdown before InputField.
                if (m_Toggle != null)
                {
                    return m_Toggle.isOn;
                }
                if (m_Dropdown != null)
                {
                    return m_Dropdown.value;
                }
                if (m_Input != null)
                {
                    return m_Input.text;
                }
                return m_Value;
            }
            set
            {
                Hook();
                m_Setting = true;
                try
                {
                    m_Value = value;
                    if (m_Toggle != null)
                    {
                        // Convert turns a null into false or 0, and a string such as "true" or "2"
                        // into its value. A value it can't convert throws, and the finally still
                        // clears m_Setting.
                        m_Toggle.isOn = Convert.ToBoolean(value);
                    }
                    else if (m_Dropdown != null)
                    {
                        m_Dropdown.value = Convert.ToInt32(value);
                    }
                    else if (m_Input != null)
                    {
                        m_Input.text = value != null ? value.ToString() : "";
                    }
                }
                finally
                {
                    m_Setting = false;
                }
            }
        }

        private void Awake()
        {
            Hook();
        }

        private void Hook()
        {
            if (m_Hooked)
            {
                return;
            }
            m_Hooked = true;
            m_Toggle = GetComponent<Toggle>();
            m_Dropdown = GetComponent<Dropdown>();
            m_Input = GetComponent<InputField>();
            if (m_Toggle != null)
            {
                m_Toggle.onValueChanged.AddListener(v => Changed());
            }
            if (m_Dropdown != null)
            {
                m_Dropdown.onValueChanged.AddListener(v => Changed());
            }
            if (m_Input != null)
            {
                m_Input.onValueChanged.AddListener(v => Changed());
            }
        }

        private void Changed()
        {
            // The nearest UIFormView above is looked up on each change, and with none the change
            // goes nowhere. Turning a toggle on, for example, sends FormEventData with this Key
            // and true.
            UIFormView form = GetComponentInParent<UIFormView>();
            if (!m_Setting && form != null)
            {
                form.OnFieldChanged(this);
            }
        }
    }
}
