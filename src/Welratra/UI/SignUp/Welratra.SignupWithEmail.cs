/*
 * Email step of sign-up. Each edit checks the text with IsValidEmail to switch Continue and the
 * field's cross marker. When editing ends, the text is stored in SignUpRequestModel, and Continue
 * clears errors and raises a submit event. The model's onSignUpUI event shows or hides the phone
 * and terms buttons, and its email check reports a taken address. Handlers on the model are
 * removed in OnDestroy.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Net.Mail;
using System;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupWithEmailView : UIView
    {
        [SerializeField] private InputField m_Email;
        [SerializeField] private Button m_UsePhoneInstead;
        [SerializeField] private Button m_TermsAndCondition;
        [SerializeField] private Button m_Continue;
        [SerializeField] private Text m_Error;

        private void Awake()
        {
            // Attached in Awake instead of Start, so the visibility toggle is in place earlier
            // than the other handlers.
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpUI += OnSwitchToEmailOrPhoneNumberFieldToggleVisibility;
        }

        private void Start()
        {
            m_Email.onValueChanged.AddListener(OnValidateEmail);
            m_Email.onEndEdit.AddListener(OnEndEdit);
            m_Continue.onClick.AddListener(OnContinue);
            SimpleSingleton<SignUpRequestModel>.Instance.onCheckEmailResponseReceived += OnCheckEmailResponseReceived;
        }

        private void OnDestroy()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpUI -= OnSwitchToEmailOrPhoneNumberFieldToggleVisibility;
            SimpleSingleton<SignUpRequestModel>.Instance.onCheckEmailResponseReceived -= OnCheckEmailResponseReceived;
        }

        private void OnSwitchToEmailOrPhoneNumberFieldToggleVisibility(bool visibility)
        {
            // Setting CanvasGroup alpha and interactable hides the buttons while keeping their
            // layout. Both buttons need a CanvasGroup.
            m_UsePhoneInstead.GetComponent<CanvasGroup>().alpha = visibility ? 1 : 0;
            m_UsePhoneInstead.GetComponent<CanvasGroup>().interactable = visibility;

            m_TermsAndCondition.GetComponent<CanvasGroup>().alpha = visibility ? 1 : 0;
            m_TermsAndCondition.GetComponent<CanvasGroup>().interactable = visibility;

        }

        private void OnCheckEmailResponseReceived(bool isAvailable)
        {
            // Only a taken address writes a message. An available one leaves the text unchanged,
            // and Continue clears it.
            if (!isAvailable)
                m_Error.text = "EMAIL IS ALREADY IN USE";
        }

        private void OnContinue()
        {
            m_Error.text = "";
            m_Email.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            var data = new WDBaseEventData(gameObject);
            FireEvent<ISubmitHandler>(data, (x, y) => x.OnSubmit(y));
        }

        private void OnValidateEmail(string email)
        {
            if (IsValidEmail(email))
            {
                m_Continue.interactable = true;
                m_Email.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            }
            else
            {
                m_Continue.interactable = false;
                m_Email.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
            }
        }

        private void OnEndEdit(string email)
        {
            SimpleSingleton<SignUpRequestModel>.Instance.email = email;
        }

        public bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            try
            {
                new MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

    }
}
