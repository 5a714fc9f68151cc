/*
 * Modal sheet with two caller-labelled action buttons and a cancel button, shown and hidden by
 * changing a CanvasGroup rather than the GameObject's active state. Show relabels the buttons and
 * rebinds their click handlers on each call. A click on an action button, on the cancel button or
 * on the background button on the same object hides the sheet again.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraProfileOptionsView : UIView
    {
        [SerializeField] private Button m_FirstButton;
        [SerializeField] private Button m_SecondButton;
        [SerializeField] private Button m_CancelButton;

        private CanvasGroup _canvasGroup;
        
        private Button _backgroundTapButton;

        private void Start()
        {
            // Both components must sit on this same GameObject, and SetState depends on the
            // CanvasGroup, so SetState must not run before Start.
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

        public void Show(string firstButtonName, string secondButtonName, UnityEngine.Events.UnityAction onFirstButton, UnityEngine.Events.UnityAction onSecondButton)
        {
            SetState(true);

            m_FirstButton.GetComponentInChildren<Text>().text = firstButtonName;
            m_SecondButton.GetComponentInChildren<Text>().text = secondButtonName;
            
            // Clears the listeners from the previous Show so that each action button runs only the
            // latest callback, and runs it once.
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
        }

        private void RemoveAllActions()
        {
            m_FirstButton.onClick.RemoveAllListeners();
            m_SecondButton.onClick.RemoveAllListeners();
        }

        public void SetState(bool enable)
        {
            _canvasGroup.alpha = enable ? 1 : 0;
            _canvasGroup.interactable = enable;
            _canvasGroup.blocksRaycasts = enable;
        }
    }
}
