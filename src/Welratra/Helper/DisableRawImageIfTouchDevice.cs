/*
 * Turns off the sibling RawImage on enable unless AndroidTvChecker reports Android TV or Fire TV.
 * Nothing here turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.Helper {
    [RequireComponent(typeof(RawImage))]
    public class DisableRawImageIfTouchDevice : MonoBehaviour {
        void OnEnable()
        {
            if(!AndroidTvChecker.IsAndroidOrFireTv())
            GetComponent<RawImage>().enabled = false;
        }
    }
}
