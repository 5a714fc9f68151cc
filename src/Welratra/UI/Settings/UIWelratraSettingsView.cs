/*
 * Settings form view that fills its fields from current state each time it is enabled. The
 * mature-content toggle mirrors the current session's setting, and the staging toggle reflects the
 * SERVER player preference.
 */
using Framework.UI.Form;
using UnityEngine;


namespace Welratra.UI.Settings
{
    public class UIWelratraSettingsView : UIFormView
    {
        public const string KEY_FORM_FIELD_ALLOW_MATURE_CONTENT = "ALLOW_MATURE_CONTENT";
        public const string KEY_FORM_FIELD_DEV_USE_STAGING = "DEV_USE_STAGING";

        void OnEnable()
        {
            Get(KEY_FORM_FIELD_ALLOW_MATURE_CONTENT).Value = Singleton<SessionManager>.Instance.CurrentSession.AllowExplicitContent;
            var useStagingField = Get(KEY_FORM_FIELD_DEV_USE_STAGING);
            // With no SERVER key, the toggle shows staging as on. This matches the default of 0
            // that the settings controller treats as staging.
            if(!PlayerPrefs.HasKey("SERVER"))
            {
                useStagingField.Value = true;
                return;
            }
            useStagingField.Value = PlayerPrefs.GetInt("SERVER", 0) == 0;
        }


    }
}
