/*
 * The app's own state on this device.
 */
using UnityEngine;

namespace Welratra
{
    public class AppModel
    {
        private const string FIRST_LAUNCH = "FIRST_LAUNCH";

        public bool IsFirstLaunch
        {
            get { return PlayerPrefs.GetInt(FIRST_LAUNCH, 1) == 1; }
            set { PlayerPrefs.SetInt(FIRST_LAUNCH, value ? 1 : 0); }
        }
    }
}
