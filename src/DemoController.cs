/*
 * Stores a serialized list of delays and offers a coroutine that waits in real, unscaled seconds
 * before running an optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemoController : MonoBehaviour
{

    public float[] delay;

    int current_index;
    void Start()
    {

    }

    IEnumerator WaitAndDo(System.Action callback, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        callback?.Invoke();
    }
}
