/*
 * Drives the username form. The username and password fields switch the submit button on and off.
 * The shared SignUpRequestModel tells the form whether the password field is shown and whether a
 * username is free. On submit, the button copies the entered values into that model and then
 * raises a submit event. Handlers are attached in Awake and removed in OnDestroy, so the
 * long-lived singleton stops calling into a destroyed form.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraCreateUsernameFormView : UIView
    {
        [SerializeField] private InputField m_Username;
        [SerializeField] private InputField m_Password;
        [SerializeField] private Button m_LoginButton;
        [SerializeField] private Text m_Error;

        private void Awake()
        {
            m_Username.onValueChanged.AddListener(OnValidateUsername);
            m_Password.onValueChanged.AddListener(OnValidatePassword);
            m_LoginButton.onClick.AddListener(OnLoginButton);
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpResponseReceived += OnResponseReceived;
            SimpleSingleton<SignUpRequestModel>.Instance.onUsernameAvailableResponseReceived += OnUsernameAvailableResponseReceived;
            SimpleSingleton<SignUpRequestModel>.Instance.onPasswordFieldToggleVisibility += OnPasswordFieldToggleVisibility;
        }

        private void OnDestroy()
        {
            SimpleSingleton<SignUpRequestModel>.Instance.onSignUpResponseReceived -= OnResponseReceived;
            SimpleSingleton<SignUpRequestModel>.Instance.onUsernameAvailableResponseReceived -= OnUsernameAvailableResponseReceived;
            SimpleSingleton<SignUpRequestModel>.Instance.onPasswordFieldToggleVisibility -= OnPasswordFieldToggleVisibility;
        }

        private void OnPasswordFieldToggleVisibility(bool isEnabled)
        {
            // Hides the field through its CanvasGroup instead of deactivating it, so the layout is
            // kept. The field needs a CanvasGroup component for these calls to work.
            m_Password.GetComponent<CanvasGroup>().alpha = isEnabled ? 1 : 0;
            m_Password.GetComponent<CanvasGroup>().interactable = isEnabled;
        }

        private void OnUsernameAvailableResponseReceived(bool isAvailable)
        {
            if(!isAvailable)
            {
                m_Error.text = "USERNAME IS NOT AVAILABLE";
                m_LoginButton.interactable = false;
            }
            else
            {
                m_Error.text = "";
                m_LoginButton.interactable = true;
            }
        }

        private void OnResponseReceived(Error error)
        {
            // Undoes the disabling done in OnLoginButton whatever the outcome. On failure the
            // message uses the error's comment text; on success the text cleared at submit stays
            // empty.
            m_LoginButton.interactable = true;
            if (error != null)
            {
                m_Error.text = error.localizedString.comment;
            }
        }

        private void OnValidateUsername(string username)
        {
            if (!string.IsNullOrEmpty(username))
            {
                // The password text only matters when the model says the password field is shown.
                // Otherwise a non-empty username alone enables the button.
                if (SimpleSingleton<SignUpRequestModel>.Instance.showPassword)
                {
                    m_LoginButton.interactable |= !string.IsNullOrEmpty(m_Password.text);
                }
                else
                {
                    m_LoginButton.interactable = true;
                }
            }
            else
            {
                m_LoginButton.interactable = false;
            }
        }

        private void OnValidatePassword(string password)
        {
            if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(m_Username.text))
            {
                m_LoginButton.interactable = true;
            }
            else
            {
                m_LoginButton.interactable = false;
            }
        }

        private void OnLoginButton()
        {
            // Disabled first, so a second tap cannot submit again before OnResponseReceived
            // re-enables the button.
            m_LoginButton.interactable = false;
            m_Username.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            // The model is filled before the event fires, so whatever handles the submit reads the
            // current values. The password is copied only while its field is shown.
            SimpleSingleton<SignUpRequestModel>.Instance.username = m_Username.text;
            if (SimpleSingleton<SignUpRequestModel>.Instance.showPassword)
            {
                SimpleSingleton<SignUpRequestModel>.Instance.password = m_Password.text;
                m_Password.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            }
            m_Error.text = "";
            var data = new WDBaseEventData(gameObject);
            FireEvent<ISubmitHandler>(data, (x, y) => x.OnSubmit(data));
        }
    }
}
