/*
 * Phone step of sign-up. Each edit runs IsValidPhoneNumber to switch Continue and the field's
 * cross marker. When editing ends, the number is stored as the model's local number, and Continue
 * raises a submit event. Country codes set on SignUpRequestModel go to the country code button,
 * SMS-send errors show the error's key, and onSignUpUI shows or hides the use-email button. All
 * model handlers are removed in OnDestroy.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupWithPhoneView : UIView
    {
        [SerializeField] private InputField m_PhoneNumber;
        [SerializeField] private Button m_UseEmailInstead;
        [SerializeField] private Button m_Continue;
        [SerializeField] private Text m_Error;

        [SerializeField] private UICountryCodeButton m_UICountryCodeButton;

        private void Awake()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpUI += OnSignUpUI;
        }

        private void Start()
        {
            m_PhoneNumber.onValueChanged.AddListener(OnValidatePhoneNumber);
            m_PhoneNumber.onEndEdit.AddListener(OnEndEdit);
            m_Continue.onClick.AddListener(OnContinue);
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberSMSSent += OnPhoneNumberSMSSent;
            SimpleSingleton<SignUpRequestModel>.Instance.onCountryCodeSet += OnCountryCodeSet;

        }

        private void OnDestroy()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpUI -= OnSignUpUI;
            SimpleSingleton<SignUpRequestModel>.Instance.onPhoneNumberSMSSent -= OnPhoneNumberSMSSent;
            SimpleSingleton<SignUpRequestModel>.Instance.onCountryCodeSet -= OnCountryCodeSet;
        }

        private void OnSignUpUI(bool visibility)
        {
            m_UseEmailInstead.GetComponent<CanvasGroup>().alpha = visibility ? 1 : 0;
            m_UseEmailInstead.GetComponent<CanvasGroup>().interactable = visibility;
        }

        private void OnPhoneNumberSMSSent(Error error)
        {
            if (error != null)
            {
                m_Error.text = error.localizedString.key;
            }
        }
        private void OnCountryCodeSet(string code)
        {
            // Forwards the code unchanged to the country code button.
            m_UICountryCodeButton.OnFetchCountryData(code);
        }

        private void OnValidatePhoneNumber(string phoneNumber)
        {
            if (IsValidPhoneNumber(phoneNumber))
            {
                m_Continue.interactable = true;
                m_PhoneNumber.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            }
            else
            {
                m_Continue.interactable = false;
                m_PhoneNumber.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
            }
        }

        private void OnContinue()
        {
            m_Error.text = "";
            m_PhoneNumber.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            var data = new WDBaseEventData(gameObject);
            FireEvent<ISubmitHandler>(data, (x, y) => x.OnSubmit(y));
        }

        private void OnEndEdit(string phoneNumber)
        {
            // Stores the text as typed, whether or not it passed validation.
            SimpleSingleton<SignUpRequestModel>.Instance.phoneNumber.localNumber = phoneNumber;
        }
        public static bool IsValidPhoneNumber(string number)
        {
            // Anchored at both ends, the pattern takes an optional plus, an optional leading
            // group, an optional bracketed group, then a run that ends in a digit, so at least two
            // characters are needed. For example, "+1 (555) 123 4567" matches as "+", "1 ",
            // "(555)", " 123 456" and "7", while a single "5" fails.
            return Regex.Match(number, @"^\+?(\d[\d-. ]+)?(\([\d-. ]+\))?[\d-. ]+\d$").Success;
        }
    }
}
