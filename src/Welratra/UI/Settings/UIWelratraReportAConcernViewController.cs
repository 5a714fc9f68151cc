/*
 * Report-a-concern screen. Done dismisses it. Submit reads the form's values, which arrive as a
 * dictionary keyed by field name, and takes the concern type and message from it. A request with
 * the message as detail is then sent through the ReportIssueModel before the screen closes.
 */
using Framework.EventSystems;
using Framework.UI;
using Framework.UI.Form;
using Newtonsoft.Json;
using Welratra.Enum;
using Welratra.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Welratra.UI.Settings
{
    public class UIWelratraReportAConcernViewController : Framework.UI.UIViewController
        , IDoneEventHandler
        , ISubmitHandler
    {
        public void OnDone(WDBaseEventData data)
        {
            this.Dismiss();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit expects FormEventData whose Value is the form's field dictionary.
            FormEventData formEventData = (FormEventData)eventData;
            Dictionary<string, object> postData = (Dictionary<string, object>)formEventData.Value;            

            Debug.Log("UIWelratraReportAConcernViewController: Trying to submit... \n " + JsonConvert.SerializeObject(postData));

            // The drop-down value is cast straight to ConcernType, and the message is read from
            // the CONCERN_MESSAGE field.
            ConcernType concernType = (ConcernType)postData[UIWelratraReportAConcernView.KEY_FORM_FIELD_CONCERN_TYPE_DROP_DOWN];
            string concernMessage = (string)postData["CONCERN_MESSAGE"];
            // A null or empty message is logged and dropped, and the screen stays open so the user
            // can add text.
            if(string.IsNullOrEmpty(concernMessage))
            {
                Debug.LogError("UIWelratraReportAConcernViewController: Message is empty send request ignored");
                return;
            }   

            // Only the message travels in the request parameters under the detail key; the concern
            // type is passed separately to Send.
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams["detail"] = concernMessage;
            //Report a concern model
            SimpleSingleton<ReportIssueModel>.Instance.Send(concernType, requestParams);
            this.Dismiss();
        }
    }
}
