/*
 * Keeps a username label in step with the shared profile model and drives the embedded recommended
 * users list. Start subscribes a lambda to the model's name change event that writes into the
 * label, and enabling or disabling this view forwards appear and disappear to the list.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraAddFriendsView : UIView
    {
        [SerializeField]
        Text m_Username;

        [Space]
        [SerializeField]
        private UIWelratraRecommendedUsersView m_RecommendedUsersView;

        private void Start()
        {
            SimpleSingleton<EditProfileModel>.Instance.onNameChanged += (userName) =>
            {
                m_Username.text = userName;
            };
        }

        protected override void OnViewEnabled()
        {
            m_RecommendedUsersView.OnViewAppear();
        }

        protected override void OnViewDisabled()
        {
            m_RecommendedUsersView.OnViewDisappear();
        }
    }
}
