/*
 * Drives the login form: it loads the app logo, enables the login button only while both fields
 * hold text, and on press raises a LoginData submit event for a handler to act on. The result
 * comes back through LoginRequestModel.onResponseReceived, which either marks both fields with a
 * cross and shows the error, or clears the fields and their crosses.
 */
using UnityEngine;
using Framework.UI;
using Norvanor.UI;
using UnityEngine.UI;
using DG.Tweening;
using Framework.EventSystems;
using UnityEngine.EventSystems;

namespace Welratra.UI.Login
{
    public class UIWelratraLoginFormView : UIView
    {
        [SerializeField] UIURLImage m_Logo;
        [SerializeField] Image m_background;
        [SerializeField] InputField m_UserID;
        [SerializeField] InputField m_Password;
        [SerializeField] Button m_LoginButton;
        [SerializeField] Text m_Error;
        bool firstSelect;

        void Start()
        {
            m_UserID.onValueChanged.AddListener(OnValidateUserID);
            m_Password.onValueChanged.AddListener(OnValidatePassword);
            m_LoginButton.onClick.AddListener(OnLoginButton);

            LoginRequestModel.Instance.onResponseReceived += OnResponseReceived;
            m_Logo.OnImageReady += OnImageReady;
            m_Logo.LoadImage(NetworkConnection.Instance.appConfig.logo);
            // For any app config id other than the one compared here, the background sprite is
            // dropped in favour of plain black.
            if (NetworkConnection.Instance.appConfig.id != "rheoapp")
            {
                m_background.sprite = null;
                m_background.color = Color.black;
            }
        }
        void OnImageReady(Texture2D texture)
        {
            var rawImage = m_Logo.GetComponent<RawImage>();
            rawImage.enabled = true;
            rawImage.texture = texture;
            // Keeps the layout width and scales height to the texture's aspect: a 400x200 texture
            // in a 300-wide rect gives height (200/400)*300 = 150.
            var width = m_Logo.GetComponent<RectTransform>().sizeDelta.x;
            var textureWidth = (float)texture.width;
            var height = (texture.height / textureWidth) * width;
            var size = new Vector2(width, height);
            m_Logo.GetComponent<RectTransform>().sizeDelta = size;
        }

        public void Update()
        {
            // Only selected once
            if (Input.GetKeyDown(KeyCode.JoystickButton0) && firstSelect == false)
            {
                // The first JoystickButton0 press focuses the user ID field so a controller can
                // start typing.
                SelectSubView(m_UserID);
                firstSelect = true;
                return;
            }
        }

        void OnResponseReceived(Error error)
        {
            if (error != null)
            {
                m_UserID.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);
                m_Password.GetComponent<UIWelratraInputFieldView>().SetCrossState(true);

                Debug.Log("Error: " + error.localizedString);
                // The error text shows the localization key of the error rather than a translated
                // string.
                m_Error.text = error.localizedString.key; 
                return;
            }

            // On success the typed credentials are cleared so they do not remain in the form.
            m_UserID.text = "";
            m_Password.text = "";
            m_UserID.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            m_Password.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);

            m_Error.text = "";
        }

        private void OnValidateUserID(string id)
        {
            // Both validators test the same pair because either field may change last; the button
            // is enabled only when neither field is empty.
            if(!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(m_Password.text) )
            {
                m_LoginButton.interactable = true;
            }
            else
            {
                m_LoginButton.interactable = false;   
            }
        }

        private void OnValidatePassword(string password)
        {
            if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(m_UserID.text))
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
            // Clearing the old error and crosses before submitting means a new response starts
            // from a blank state.
            m_Error.text = "";
			m_UserID.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
			m_Password.GetComponent<UIWelratraInputFieldView>().SetCrossState(false);
            LoginData loginData = new LoginData(this.gameObject, m_UserID.text, m_Password.text);
            // FireEvent delivers the LoginData to ISubmitHandler receivers;
            // UIWelratraLoginViewController implements OnSubmit and starts the actual request.
            FireEvent<ISubmitHandler>(loginData, (x, y) => { x.OnSubmit(y); });
        }
    }
}
