/*
 * Second step of a password change: two fields are checked against each other when editing ends.
 * The reset button is enabled only when they match. On submit the value goes to
 * EditProfileModel.newPassword and a done event is raised, while onPasswordChanged reports
 * failures back onto both fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Norvanor.UI;
using Framework.EventSystems;
using UnityEngine.EventSystems;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraEnterNewPasswordView : UIView
    {
        [SerializeField] InputField m_NewPassword;
        [SerializeField] InputField m_NewPasswordAgain;
        [SerializeField] Button m_ResetPassword;
        [SerializeField] Text m_Error;

        /// <summary>
        /// Last value committed in the first field, compared with the second field.
        /// </summary>
        string _password;

        void Start()
        {
            m_ResetPassword.onClick.AddListener(OnNext);
            EditProfileModel.Instance.onPasswordChanged += OnPasswordChanged;
            m_NewPassword.onEndEdit.AddListener(OnValidatePassword);
            m_NewPasswordAgain.onEndEdit.AddListener(OnValidatePasswordAgain);
        }

        void OnPasswordChanged(Error error)
        {
            // Only failures are shown here; success leaves the view unchanged.
            if (error != null)
            {
                m_Error.text = error.localizedString.key;
                m_NewPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
                m_NewPasswordAgain.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
            }
        }

        void OnValidatePassword(string password)
        {
            _password = password;
            // Editing the first field again re-checks the match, but only once the second field
            // has text.
            if (!string.IsNullOrEmpty(m_NewPasswordAgain.text))
            {
                OnValidatePasswordAgain(m_NewPasswordAgain.text);
            }
        }

        void OnValidatePasswordAgain(string password)
        {
            // Example: "abc" then "abd" marks both fields and disables the button; matching text
            // clears the marks and enables it.
            if (_password != password)
            {
                m_NewPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
                m_NewPasswordAgain.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
                m_Error.text = "BOTH PASSWORD FIELD SHOULD BE SAME";
                m_ResetPassword.interactable = false;
            }
            else
            {
                m_NewPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
                m_NewPasswordAgain.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
                m_Error.text = "";
                m_ResetPassword.interactable = true;
            }
        }

        void OnNext()
        {
            m_Error.text = "";
            m_NewPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            m_NewPasswordAgain.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            // Only the first field is read; the match check above is what keeps it equal to the
            // second.
            EditProfileModel.Instance.newPassword = m_NewPassword.text;

            WDBaseEventData data = new WDBaseEventData(m_ResetPassword.gameObject);
            this.FireEvent<IDoneEventHandler>(data, (x, y) => { x.OnDone(data); });
        }
    }
}
