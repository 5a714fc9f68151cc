/*
 * Options sheet with four caller-labelled action buttons plus cancel, shown and hidden through the
 * alpha, interactability and raycast blocking of a CanvasGroup on the same object. Show labels
 * each button from the Text in its children and binds the given callback, which runs before the
 * sheet hides itself. Cancel and taps on the background button also hide it.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserProfileOptionsView : UIView
    {
        [Header("Links")]
        [SerializeField] private Button m_FirstButton;
        [SerializeField] private Button m_SecondButton;
        [SerializeField] private Button m_ThirdButton;
        [SerializeField] private Button m_FourthButton;

        [Space]
        [SerializeField] private Button m_CancelButton;

        private CanvasGroup _canvasGroup;
        private Button _backgroundTapButton;

        /// <summary>
        /// Both components are taken from this object, so it needs a CanvasGroup and a Button, and
        /// SetState works only after Start has run.
        /// </summary>
        private void Start()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _backgroundTapButton = GetComponent<Button>();
            
            _backgroundTapButton.onClick.AddListener(() =>
            {
                SetState(false);
            });
            
            m_CancelButton.onClick.AddListener(() =>
            {
                SetState(false);
            });
        }

        /// <summary>
        /// Callbacks may be null, in which case the button only hides the sheet. Each label goes to
        /// the first Text found in that button's children.
        /// </summary>
        public void Show(string firstButtonName, string secondButtonName, string thirdButtonName, string fourthButtonName, UnityEngine.Events.UnityAction onFirstButton, UnityEngine.Events.UnityAction onSecondButton, UnityEngine.Events.UnityAction onThirdButton, UnityEngine.Events.UnityAction onFourthButton)
        {
            SetState(true);

            m_FirstButton.GetComponentInChildren<Text>().text = firstButtonName;
            m_SecondButton.GetComponentInChildren<Text>().text = secondButtonName;
            m_ThirdButton.GetComponentInChildren<Text>().text = thirdButtonName;
            m_FourthButton.GetComponentInChildren<Text>().text = fourthButtonName;
            
            // Drops the listeners from the previous Show so that each click runs only the newest
            // callback.
            RemoveAllActions();

            m_FirstButton.onClick.AddListener(() =>
            {
                onFirstButton?.Invoke();
                SetState(false);

            });

            m_SecondButton.onClick.AddListener(() =>
            {
                onSecondButton?.Invoke();
                SetState(false);

            });
            
            m_ThirdButton.onClick.AddListener(() =>
            {
                onThirdButton?.Invoke();
                SetState(false);

            });
            
            m_FourthButton.onClick.AddListener(() =>
            {
                onFourthButton?.Invoke();
                SetState(false);

            });
        }

        private void RemoveAllActions()
        {
            m_FirstButton.onClick.RemoveAllListeners();
            m_SecondButton.onClick.RemoveAllListeners();
            m_ThirdButton.onClick.RemoveAllListeners();
            m_FourthButton.onClick.RemoveAllListeners();

        }

        /// <summary>
        /// True makes the sheet visible and clickable. False sets alpha to zero and stops the sheet
        /// from blocking raycasts, so input reaches whatever lies behind it.
        /// </summary>
        public void SetState(bool enable)
        {
            _canvasGroup.alpha = enable ? 1 : 0;
            _canvasGroup.interactable = enable;
            _canvasGroup.blocksRaycasts = enable;
        }
    }
}
