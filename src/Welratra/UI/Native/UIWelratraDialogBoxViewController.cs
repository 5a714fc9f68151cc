/*
 * Handles the dialog box's two buttons by action ID: CONTINUE opens the URL stored in
 * NativeUIModel and then dismisses, CANCEL only dismisses, and any other ID is ignored.
 */
using Framework.UI;
using Framework.EventSystems;
using SRF;
using UnityEngine;

namespace Welratra.UI.Native
{
    public class UIWelratraDialogBoxViewController : UIViewController, IActionWithIDEventHandler
    {
        /// <summary>
        /// These must match the IDs that the dialog's buttons send.
        /// </summary>
        private const string CANCEL = "CANCEL";
        private const string CONTINUE = "CONTINUE";
        void OnContinue()
        {
            SimpleSingleton<NativeUIModel>.Instance.OpenUrl();
            Dismiss();
        }

        void OnCancel()
        {
            Dismiss();
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case CONTINUE:
                    OnContinue();
                    return;
                case CANCEL:
                    OnCancel();
                    return;
            }
        }
    }
}
