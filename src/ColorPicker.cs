/*
 * Declares UnityEvent types that carry a Color or three floats, plus a MonoBehaviour whose Start
 * and Update are empty.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Serializable, so fields of this event type can be shown and wired in the Inspector.
/// </summary>
[Serializable]
public class ColorChangedEvent : UnityEvent<Color> {}

public class HSVChangedEvent : UnityEvent<float, float, float> { }

public class TestCompression : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
