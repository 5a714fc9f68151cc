/*
 * Edit-profile form. It fills its fields from LoginManager credentials whenever they change, and
 * writes the user's edits back into EditProfileModel. Awake wires the input, dropdown and button
 * listeners, and the model events for date, picture and phone verification. OnEnable and OnDisable
 * add and remove the credentials listener as a pair. The gender dropdown has special handling: its
 * listener is detached while values are set from code, its caption is reapplied after a short
 * delay, and its popup list is moved to the "GUI" sorting layer when it opens.
 */
using Framework.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System;
using Norvanor.UI;
using Framework.EventSystems;
using UnityEngine.EventSystems;
using Welratra.UI.SignUp;

namespace Welratra.UI.Profile
{
    public class UIWelratraEditProfileView : UIView
    {
        [SerializeField] TMP_InputField m_UsersName;
        [SerializeField] TMP_InputField m_Description;
        [SerializeField] GameObject m_CustomGenderPanel;
        [SerializeField] Text m_Birthday;
        [SerializeField] Text m_Username;
        [SerializeField] Text m_Email;
        [SerializeField] GameObject m_VerifyEmail;
        [SerializeField] GameObject m_EmailVerifiedExclaimation;
        [SerializeField] Text m_PhoneNumber;
        [SerializeField] Text m_FacebookButtonText;
        [SerializeField] Button m_FacebookButton;
        [SerializeField] Dropdown m_Gender;
        [SerializeField] Button m_CustomGenderOkButton;
        [SerializeField] InputField m_CustomGenderValue;
        [SerializeField] RawImage m_ProfilePicture;
        [SerializeField] Button m_ProfilePictureButton;
        [SerializeField] UIWelratraProfileOptionsView m_ProfileOptionsView;
        [SerializeField] Texture m_ProfilePicturePlaceholder;

        string _oldAvatar;
        /// <summary>
        /// Declared but not read in this class.
        /// </summary>
        Gender _previousGender;
        bool _isUpdating = false;
        /// <summary>
        /// The caption coroutine currently running, kept so a newer one can stop it first.
        /// </summary>
        Coroutine _setGenderCaptionAfterAWhile;

        public override void Awake()
        {
            base.Awake();

            // Default caption until credentials arrive.
            m_Gender.captionText.text = "Gender";
            m_UsersName.onEndEdit.AddListener(OnNameUpdated);
            m_Description.onEndEdit.AddListener(OnBioUpdated);
            m_Gender.onValueChanged.AddListener(OnGenderValueChanged);
            m_CustomGenderOkButton.onClick.AddListener(OnCustomGenderSet);
            m_ProfilePictureButton.onClick.AddListener(OnProfilePictureButton);

            EditProfileModel.Instance.onDatePicked += OnDatePicked;
            EditProfileModel.Instance.onPictureTaken += OnPictureTaken;
            
            SignUpRequestModel.Instance.onPhoneNumberCodeVerified += OnPhoneNumberCodeVerified;

            // Called once from Awake; each call adds another click entry to the EventTrigger.
            DropDownFix();
        }

        void OnEnable()
        {
            LoginManager.Instance.AddCredentialsChangedListner(OnCredentialsDidChange);
        }

        void OnDisable()
        {
            LoginManager.Instance.RemoveCredentialsChangedListner(OnCredentialsDidChange);
        }

        void OnCredentialsDidChange(UserCredentials _old, UserCredentials _new) => SetFieldValues(_new);

        void OnPhoneNumberCodeVerified(Error error)
        {
            if (error == null)
            {
                // Runs only on success, and only when the current credentials have a phone number.
                if (LoginManager.Instance.currentCredentials?.phone != null)
                {
                    m_PhoneNumber.text = LoginManager.Instance.currentCredentials?.phone.ToString();
                }
            }
        }

        // Trick for the dorpdown to be shown on top
        void DropDownFix()
        {
            // Reuses an existing EventTrigger or adds one, then attaches a PointerClick entry that
            // starts WaitForDropDown.
            EventTrigger trigger = m_Gender.GetComponent<EventTrigger>();

            if (trigger == null)
            {
                trigger = m_Gender.gameObject.AddComponent<EventTrigger>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener(data => { StartCoroutine(WaitForDropDown()); });
            trigger.triggers.Add(entry);
        }

        IEnumerator WaitForDropDown()
        {
            // Unity's Dropdown creates a child named "Dropdown List" when it opens; this waits for
            // it and then gives its Canvas the "GUI" sorting layer.
            yield return new WaitUntil(() => m_Gender.transform.Find("Dropdown List") != null);

            Transform dropdown = m_Gender.transform.Find("Dropdown List");
            if (dropdown != null)
            {
                dropdown.GetComponent<Canvas>().sortingLayerName = "GUI";
            }
        }

        void SetFieldValues(UserCredentials user)
        {
            Debug.Log("#SetFieldValues");
            if (user == null) return;

            m_Username.text = !string.IsNullOrEmpty(user.username) ? user.username : "";
            m_UsersName.text = !string.IsNullOrEmpty(user.name) ? user.name : "";
            // Empty fields show placeholders: "Email" for email and "+" for phone.
            m_Email.text = !string.IsNullOrEmpty(user.email) ? user.email : "Email";
            m_PhoneNumber.text = user.phone != null ? user.phone.ToString() : "+";
            m_Description.text = !string.IsNullOrEmpty(user.description) ? user.description : "";

            // The birthday text is changed only when a birthday exists; otherwise the old text
            // stays.
            if (user.birthday != null) m_Birthday.text = (user.birthday ?? DateTime.Now).ToShortDateString();

            // Detaches the listener so setting the value from code does not write the gender back
            // to the model or open the custom panel. All runtime listeners are removed, then only
            // OnGenderValueChanged is added back.
            m_Gender.onValueChanged.RemoveAllListeners();
            // A null gender selects option 0.
            m_Gender.value = (int)(user.gender ?? 0);
            if (!string.IsNullOrEmpty(user.customGender))
            {
                // The custom text is shown now and again after 0.3 s. Any earlier delayed caption
                // is stopped first, so only the latest one is applied.
                m_Gender.captionText.text = user.customGender;
                
                if (_setGenderCaptionAfterAWhile != null)
                {
                    StopCoroutine(_setGenderCaptionAfterAWhile);
                }
                
                _setGenderCaptionAfterAWhile = StartCoroutine(SetGenderCaptionAfterAWhile(user.customGender));
            }
            else if (user.gender == null)
            {
                if (_setGenderCaptionAfterAWhile != null)
                {
                    StopCoroutine(_setGenderCaptionAfterAWhile);
                }
                
                _setGenderCaptionAfterAWhile = StartCoroutine(SetGenderCaptionAfterAWhile("Gender"));
            }
            m_Gender.onValueChanged.AddListener(OnGenderValueChanged);

            m_FacebookButton.interactable = !user.isConnectedToFacebook;
            m_FacebookButtonText.text = user.isConnectedToFacebook ? "Signed in with Facebook" : "Sign in with Facebook";

            // A missing email counts as validated, so the verify button and warning mark are
            // hidden when there is no email.
            bool isEmailValidated = user.emailValidated || string.IsNullOrEmpty(user.email);

            m_VerifyEmail.SetActive(!isEmailValidated);
            m_EmailVerifiedExclaimation.SetActive(!isEmailValidated);

            if (!string.IsNullOrEmpty(user.avatar))
            {
                // Same avatar guard as the profile view. An unchanged URL or one pending local
                // picture skips the load. This is the method's last step, so the early returns
                // skip nothing else.
                if (!string.IsNullOrEmpty(_oldAvatar) && _oldAvatar == user.avatar) return;

                if (_isUpdating)
                {
                    _isUpdating = false;
                    return;
                }

                _oldAvatar = user.avatar;

                UIURLImage image = m_ProfilePicture.GetComponent<UIURLImage>();
                // Unlike the profile view, this assigns the loaded texture even when it is null.
                image.OnImageReady = (Texture2D texture) => { m_ProfilePicture.texture = texture; };
                image.LoadImage(user.avatar);
            }

            else m_ProfilePicture.texture = m_ProfilePicturePlaceholder;
        }

        IEnumerator SetGenderCaptionAfterAWhile(string caption)
        {
            // Waits 0.3 s before setting the caption, which outlasts the dropdown's own refresh of
            // the caption after its value changes.
            yield return new WaitForSeconds(0.3f);
            
            m_Gender.captionText.text = caption;
        }

        void OnNameUpdated(string usersName)
        {
            // Empty text is ignored, so the name cannot be cleared from this field; the same holds
            // for the bio below.
            if (string.IsNullOrEmpty(usersName)) return;

            EditProfileModel.Instance.name = usersName;
        }

        void OnBioUpdated(string description)
        {
            if (string.IsNullOrEmpty(description)) return;

            EditProfileModel.Instance.description = description;
        }

        void OnGenderValueChanged(int value)
        {
            // The option index is cast straight to Gender, so the dropdown options must follow the
            // enum's order.
            EditProfileModel.Instance.gender = (Gender)value;
            if (value == (int)Gender.custom) ToggleCustomGenderPanel(true);
        }

        void OnCustomGenderSet()
        {
            // Empty custom text leaves the panel open and the model unchanged.
            if (string.IsNullOrEmpty(m_CustomGenderValue.text)) return;

            m_Gender.captionText.text = m_CustomGenderValue.text;
            EditProfileModel.Instance.customGender = m_CustomGenderValue.text;
            ToggleCustomGenderPanel(false);
        }

        void OnDatePicked(DateTime date)
        {
            m_Birthday.text = date.ToShortDateString();
        }

        void ToggleCustomGenderPanel(bool isEnabled)
        {
            // Hides or shows the panel through its CanvasGroup, so the object stays active while
            // it blocks no input when hidden.
            m_CustomGenderPanel.GetComponent<CanvasGroup>().alpha = isEnabled ? 1 : 0;
            m_CustomGenderPanel.GetComponent<CanvasGroup>().interactable = isEnabled;
            m_CustomGenderPanel.GetComponent<CanvasGroup>().blocksRaycasts = isEnabled;
        }

        void OnProfilePictureButton()
        {
            // Offers two choices, each wired to the matching EditProfileModel capture method; the
            // result comes back through onPictureTaken.
            m_ProfileOptionsView.Show("Photo Library", "Take a Picture", EditProfileModel.Instance.TakePictureFromGallery, EditProfileModel.Instance.TakePictureFromCamera);
        }

        void OnPictureTaken(Texture2D texture)
        {
            if (texture == null) return;

            // Shows the picture at once and sets the flag that makes SetFieldValues skip its next
            // avatar reload.
            _isUpdating = true;

            m_ProfilePicture.texture = texture;
        }
    }
}
