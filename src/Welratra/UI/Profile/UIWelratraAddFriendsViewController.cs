/*
 * Add-friends screen that goes back by popping itself off the parent navigation controller. A BACK
 * action or Escape on Android or Fire TV triggers this. Before it appears, it raises the
 * edit-profile model's OnViewAppear event, and once shown on a non-TV device it locks the screen
 * to portrait.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Welratra.UI.Profile
{
    public class UIWelratraAddFriendsViewController : Framework.UI.UIViewController
        , IActionWithIDEventHandler
    {
        [Header("Links")]
        [SerializeField] private UIWelratraUserProfileViewController m_UserProfileViewController = default;

        private const string BACK = "BACK";
        void Update()
        {
            // Escape is handled only on Android or Fire TV, where Unity reports the device back
            // button as Escape.
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidTvChecker.IsAndroidOrFireTv())
            {
                OnBack();
            }
        }

        public override void OnViewWillAppear()
        {
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear?.Invoke();
        }

        public override void OnViewDidDisappear()
        {
        }

        /// <summary>
        /// Assumes the parent is a UINavigationController, and pops this screen to return to the
        /// previous one.
        /// </summary>
        void OnBack()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        public override void OnViewDidAppear()
        {
            if (!AndroidTvChecker.IsAndroidOrFireTv())
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            if (id == BACK)
            {
                OnBack();
                return;
            }
        }


    }

}
