/*
 * Keeps the email label in step with the profile model: Awake subscribes OnEmailSet to its
 * onEmailSet event and OnDestroy removes it, so each new email value replaces the label text.
 */
using Framework.UI;
using Welratra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraVerifyEmailView : UIView
    {
        [SerializeField] private Text m_Email = default;

        private void Awake()
        {
            SimpleSingleton<EditProfileModel>.Instance.onEmailSet += OnEmailSet;
        }

        private void OnDestroy()
        {
            SimpleSingleton<EditProfileModel>.Instance.onEmailSet -= OnEmailSet;
        }

        private void OnEmailSet(string email)
        {
            m_Email.text = email;
        }

    }
}
