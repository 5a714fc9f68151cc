/*
 * Prefab view for one row in the following-users list. It exposes its username text, avatar image,
 * row button and follow toggle so that the list view can fill them in and attach click handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.UI;
using DG.Tweening;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraFollowingUserButtonView : UIView
    {
        [Header("Links")]
        [SerializeField] private Text m_UsernameText;
        [SerializeField] private RawImage m_AvatarImage;

        [Space]
        [SerializeField] private Button m_FollowingUserButton;
        [SerializeField] private Toggle m_FollowToggle;

        public Text usernameText => m_UsernameText;
        public RawImage avatarImage => m_AvatarImage;
        
        public Button followingUserButton => m_FollowingUserButton;
        public Toggle followToggle => m_FollowToggle;
    }
}
