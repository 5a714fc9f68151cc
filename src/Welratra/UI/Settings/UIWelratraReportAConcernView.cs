/*
 * Form view for reporting a concern; it exposes the form key of the concern-type drop-down.
 */
using Framework.UI.Form;

namespace Welratra.UI.Settings
{
    public class UIWelratraReportAConcernView : UIFormView
    {
        public const string KEY_FORM_FIELD_CONCERN_TYPE_DROP_DOWN = "CONCERN_TYPE";

        void OnEnable()
        {
           
        }

    }
}
