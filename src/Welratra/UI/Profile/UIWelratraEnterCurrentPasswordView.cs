/*
 * First step of a password change: it collects the current password, saves it in
 * EditProfileModel.oldPassword, and raises a done event. The outcome comes back through
 * onPasswordVerified, which marks the field and shows either a fixed message or the error's key.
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
    public class UIWelratraEnterCurrentPasswordView : UIView
    {
        [SerializeField] InputField m_CurrentPassword;
        [SerializeField] Button m_Next;
        [SerializeField] Text m_Error;

        void Start()
        {
            m_Next.onClick.AddListener(OnNext);
            EditProfileModel.Instance.onPasswordVerified += OnPasswordVerfied;
            m_CurrentPassword.onValueChanged.AddListener(OnPasswordValueChanged);
        }

        void OnPasswordValueChanged(string password)
        {
            // Next is enabled only while the field has text; the state before the first edit comes
            // from the inspector.
            m_Next.interactable = !string.IsNullOrEmpty(password);
        }

        void OnPasswordVerfied(bool isVerified, Error error)
        {
            if (error == null)
            {
                // A successful call that rejects the password shows a fixed message; a failed call
                // shows the error's localized key.
                if (!isVerified)
                {
                    m_Error.text = "WRONG PASSWORD";
                    m_CurrentPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
                }
            }
            else
            {
                m_Error.text = error.localizedString.key;
                m_CurrentPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
            }
        }

        void OnNext()
        {
            // Clears the previous error state before the new attempt; verification runs after the
            // done event.
            m_Error.text = "";
            m_CurrentPassword.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            EditProfileModel.Instance.oldPassword = m_CurrentPassword.text;

            WDBaseEventData data = new WDBaseEventData(m_Next.gameObject);
            this.FireEvent<IDoneEventHandler>(data, (x, y) => { x.OnDone(data); });
        }
    }
}
