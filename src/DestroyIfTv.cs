/*
 * Destroys its GameObject at Start when running on Android TV or Fire TV.
 */
using UnityEngine;

public class DestroyIfTv : MonoBehaviour
{
    void Start()
    {
        if (AndroidTvChecker.IsAndroidOrFireTv())
        {
            Destroy(gameObject);
        }
    }
}
