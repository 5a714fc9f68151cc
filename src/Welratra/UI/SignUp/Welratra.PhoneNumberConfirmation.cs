/*
 * Handles entry of the confirmation code. Any non-empty text enables Continue, the code is written
 * into SignUpRequestModel when editing ends, and Continue raises a submit event. The model's
 * verification result either shows the error's key or clears the field.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraPhoneNumberConfimationView : UIView
    {
        [SerializeField] private InputField m_Code;
        [SerializeField] private Button m_Continue;
        [SerializeField] private Text m_Error;

        private void Start()
        {
            m_Code.onValueChanged.AddListener(OnValidateCode);
            // The model receives the code only when editing ends; Continue itself does not copy
            // it.
            m_Code.onEndEdit.AddListener(OnEndEdit);
            m_Continue.onClick.AddListener(OnContinue);
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberCodeVerified += OnPhoneNumberCodeVerified;
        }

        private void OnPhoneNumberCodeVerified(Error error)
        {
            if (error != null)
            {
                m_Error.text = error.localizedString.key;
            }
            else
            {
                // A successful check clears the entered code. Through onValueChanged, that also
                // disables Continue.
                m_Code.text = "";
            }
        }
        private void OnValidateCode(string code)
        {
            if (!string.IsNullOrEmpty(code))
            {
                m_Continue.interactable = true;
            }
            else
            {
                m_Continue.interactable = false;
            }
        }

        private void OnContinue()
        {
            m_Error.text = "";
            var data = new WDBaseEventData(gameObject);
            FireEvent<ISubmitHandler>(data, (x, y) => x.OnSubmit(y));
        }

        private void OnEndEdit(string code)
        {
            SimpleSingleton<SignUpRequestModel>.Instance.code = code;
            Debug.Log("Code OnEndEdit" + code);
        }
    }
}
