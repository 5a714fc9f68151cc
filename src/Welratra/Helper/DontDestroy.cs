/*
 * Keeps this GameObject alive across scene loads from Awake onward.
 */
using UnityEngine;

namespace Welratra.Helper {
    public class DontDestroy : MonoBehaviour {
        void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }
}
