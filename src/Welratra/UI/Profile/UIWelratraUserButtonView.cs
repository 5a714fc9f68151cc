/*
 * Prefab view for one user cell in a user grid. Initialize stores the user id and state; changes
 * to the follow toggle after that are reported to the shared model together with that id.
 */
using Framework.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserButtonView : UIView
    {
        [Space]
        [SerializeField] private Button m_UserButton;
        [SerializeField] private Toggle m_FollowToggle;

        [Space]
        [SerializeField] private RawImage m_AvatarImage;
        [SerializeField] private TextMeshProUGUI m_UsernameText;

        private int userId;
        private bool isInitialized;
        
        public Button userButton => m_UserButton;
        public Toggle followToggle => m_FollowToggle;
        public RawImage avatarImage => m_AvatarImage;
        public TextMeshProUGUI usernameText => m_UsernameText;

        public void Initialize(string username, int userId, bool isFollowing)
        {
            m_UsernameText.text = username;
            // The toggle is set on when the user is not followed and off when they are.
            m_FollowToggle.isOn = !isFollowing;
            this.userId = userId;
            isInitialized = true;
        }
        
        /// <summary>
        /// If this method is hooked to the toggle's value-changed event, the isOn change inside
        /// Initialize reaches it while isInitialized is still false, so that change is ignored
        /// rather than reported to the model.
        /// </summary>
        public async void OnFollowToggleValueChanged(bool isOn)
        {
            if (!isInitialized)
            {
                return;
            }
            SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserFollowToggled.Invoke(userId, isOn);
        }
    }
}
