/*
 * Converts an integer to its decimal string and forwards it through OnUpdate, letting int events
 * drive listeners that take strings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class IntToString : MonoBehaviour
{
    [System.Serializable]
    public class StringEvent : UnityEngine.Events.UnityEvent<string> { };

    public StringEvent OnUpdate;

    public void Invoke(int val)
    {
        Debug.Log("Invoking with " + val);
        OnUpdate?.Invoke(val.ToString());
    }
}
