/*
 * Deactivates its GameObject during Update unless running on Android TV or Fire TV.
 */
using UnityEngine;

public class DisableIfTouchDevice : MonoBehaviour
{
    private void Update()
    {
        if (!AndroidTvChecker.IsAndroidOrFireTv())
        {
            gameObject.SetActive(false);
        }
    }
}
