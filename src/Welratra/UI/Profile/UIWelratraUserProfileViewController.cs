/*
 * Shows another user's profile and walks back through the model's TargetUsers stack of visited
 * profiles before leaving the screen. STREAM_VIEW pops straight to the master player, BACK steps
 * back one profile or pops the screen, and on TV devices Escape pops the screen directly without
 * going through the stack.
 */
using UnityEngine;
using Framework.EventSystems;
using Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserProfileViewController : UIViewController, IActionWithIDEventHandler
    {
        const string STREAM_VIEW = "STREAM_VIEW";
        const string BACK = "BACK";

        [Header("Links")]
        [SerializeField]
        private UIWelratraMasterPlayerViewController m_MasterPlayerViewController;

        [Space]
        [SerializeField]
        private UIWelratraUserProfileView m_UserProfileView;

        private void Update()
        {            
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidTvChecker.IsAndroidOrFireTv())
            {
                (this.ParentViewController as Framework.UI.UINavigationController).Pop();
            }
        }

        public override void OnViewWillAppear()
        {
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear?.Invoke();
        }

        public override void OnViewDidDisappear()
        {
        }

        public void DisplayOtherUserData()
        {
            m_UserProfileView.DisplayOtherUserData();
        }

        /// <summary>
        /// With TargetUsers [A, B, C] and C on top, C is popped, B becomes TargetUserId and B is
        /// popped as well, leaving [A] while the view redraws B. With a single entry or a null
        /// stack the screen itself is popped.
        /// </summary>
        void OnBack()
        {
            if (SimpleSingleton<EditProfileModel>.Instance.TargetUsers != null && SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Count > 1)
            {
                SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Pop();
                SimpleSingleton<EditProfileModel>.Instance.TargetUserId = SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Peek().id;
                SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Pop();
                m_UserProfileView.DisplayOtherUserData();
            }
            else
            {
                (this.ParentViewController as Framework.UI.UINavigationController).Pop();
            }
        }

        void OnStreamView()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).PopTo(m_MasterPlayerViewController);
        }

        public override void OnViewDidAppear()
        {
            if (!AndroidTvChecker.IsAndroidOrFireTv())
                Screen.orientation = ScreenOrientation.Portrait;
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            // Any other id is ignored.
            if (id == STREAM_VIEW)
            {
                OnStreamView();
            }
            else if (id == BACK)
            {
                OnBack();
            }
        }
    }
}
