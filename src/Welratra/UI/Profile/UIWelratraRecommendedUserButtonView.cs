/*
 * Holds the links to one recommended-user row's title, username, avatar, row button and follow
 * toggle, and exposes them read-only so the list view can fill the row and attach listeners.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraRecommendedUserButtonView : UIView
    {
        [Header("Links")]
        [SerializeField] private Text m_TitleText;
        [SerializeField] private Text m_UsernameText;
        [SerializeField] private RawImage m_AvatarImage;

        [Space]
        [SerializeField] private Button m_RecommendedUserButton;
        [SerializeField] private Toggle m_FollowToggle;

        public Text titleText => m_TitleText;
        public Text usernameText => m_UsernameText;
        public RawImage avatarImage => m_AvatarImage;

        public Button recommendedUserButton => m_RecommendedUserButton;
        public Toggle followToggle => m_FollowToggle;
    }
}
