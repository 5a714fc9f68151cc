/*
 * Turns off the sibling Image on enable unless AndroidTvChecker reports Android TV or Fire TV.
 * Nothing here turns it back on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.Helper {
    [RequireComponent(typeof(Image))]
    public class DisableImageIfTouchDevice : MonoBehaviour {
        void OnEnable()
        {
            if(!AndroidTvChecker.IsAndroidOrFireTv())
            GetComponent<Image>().enabled = false;
        }
    }
}
