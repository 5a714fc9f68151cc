/*
 * Settings screen that ties form values to app state. Appearing locks non-TV devices to portrait
 * and logs entry, and disappearing restores auto-rotation. Actions open the report-a-concern
 * screen or dismiss without animation to switch to a development channel. The mature-content
 * toggle updates the current session and is logged. The staging toggle writes the chosen server to
 * the SERVER player preference.
 */
using UnityEngine;
using Framework.UI;
using System.Collections.Generic;
using Framework.EventSystems;
using Welratra.Analytics;

namespace Welratra.UI.Settings
{
    public class UIWelratraSettingViewController : Framework.UI.UIViewController
        , IDoneEventHandler
        , IValueChangeEventHandler
        , IActionWithIDEventHandler
    {
        [SerializeField] private UIWelratraReportAConcernViewController m_ReportConcernViewController = default;

        public void OnDone(WDBaseEventData data)
        {
            this.Dismiss();
        }

        public override void OnViewWillAppear()
        {
            if(!AndroidTvChecker.IsAndroidOrFireTv())
            {
                Screen.orientation  = ScreenOrientation.Portrait;
            }

            Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("enterSettings", false);
        }

        public override void OnViewWillDisappear()
        {
            // Auto-rotation is restored on every device when leaving, including TV devices where
            // portrait was never set.
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            Debug.Log("UIWelratraSettingViewController: Action Recieved, " + id);
            // The two IDs are checked independently, and any other ID is only logged.
            if (id == "OPEN_REPORT_CONCERN")
            {
                ParentViewController.Show(m_ReportConcernViewController);
            }
            if (id == "DEV_OPEN_TEST_CHANNEL")
            {
                ParentViewController.Dismiss(UITransitionStyle.DoNotAnimate);
                Singleton<UserManager>.Instance.DevSwitchToAlanChannel();
            }
        }

        public void OnValueChanged(WDBaseEventData eventData)
        {
            FormEventData formEventData = (FormEventData)eventData;
            Debug.Log("UIWelratraSettingViewController: ValueChanged, Key: " + formEventData.Key + ", Value: " + formEventData.Value);
            switch (formEventData.Key)
            {
                // Each case casts the value to bool, since both fields are toggles.
                case UIWelratraSettingsView.KEY_FORM_FIELD_ALLOW_MATURE_CONTENT:
                    bool isAllowed = (bool)formEventData.Value;
                    Singleton<SessionManager>.Instance.CurrentSession.AllowExplicitContent = isAllowed;
                    // The logged detail is the toggle state as the text "true" or "false".
                    Dictionary<string, object> logData = new Dictionary<string, object> { { "detail", isAllowed ? "true" : "false" } };
                    Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("allowMatureToggled", logData, true);
                    break;
                case UIWelratraSettingsView.KEY_FORM_FIELD_DEV_USE_STAGING:
                    bool isStage = (bool)formEventData.Value;
                    SetStagingServer(isStage);
                    break;
                default:
                    break;
            }
        }

       
        /// <summary>
        /// SERVER stores 0 for staging and 1 otherwise, and reads default to 0 when the key is
        /// missing. For example, with nothing stored, isStage true finds 0 and returns early.
        /// isStage false finds 0 and writes 1.
        /// </summary>
        public void SetStagingServer(bool isStage)
        {
           
            int prevServer =  PlayerPrefs.GetInt("SERVER", 0);
            // True exactly when the requested server already matches the stored one, so nothing is
            // written.
            if (isStage == (prevServer == 0))
            {
                Debug.Log("Same server nothing to do");
                return;
            }
            PlayerPrefs.SetInt("SERVER", isStage ? 0 : 1);

            Debug.Log("Server switch is applied " + PlayerPrefs.GetInt("SERVER", 0));
            
        }
    }

}
