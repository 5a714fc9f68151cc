/*
 * Deactivates its GameObject during Update when running on Android TV or Fire TV.
 */
using UnityEngine;

public class DisableIfTv : MonoBehaviour
{
    private void Update()
    {
        if (AndroidTvChecker.IsAndroidOrFireTv())
        {
            gameObject.SetActive(false);
        }
    }
}
