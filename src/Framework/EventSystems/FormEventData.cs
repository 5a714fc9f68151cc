/*
 * Event data of a form: one field's key and value on a change, every field's value by key on a submit.
 */
using UnityEngine;

namespace Framework.EventSystems
{
    public class FormEventData : WDBaseEventData
    {
        public FormEventData(GameObject sender, string key, object value) : base(sender)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }
        public object Value { get; private set; }
    }
}
