/*
 * Recommended-users list that clears old rows, shows the loading panel and fetches the first batch
 * from UserManager each time it appears. Row clicks and follow toggles are routed to the
 * edit-profile model.
 */
using static ContextService;
using UnityEngine;

namespace Welratra.UI.Profile
{
    public class UIWelratraRecommendedUsersView : UIWelratraRecommendedUserListView
    {
       
        void Start()
        {
            base.Start();
            
            RegisterForCallbacks(SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserClicked, SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserFollowToggled);
        }


        /// <summary>
        /// With reset false it only clears and shows the loading panel; a fetch happens only when
        /// reset is true.
        /// </summary>
        void Setup(bool reset)
        {
            Clear();
            DisplayLoadingPanel();

            if(reset)
                Singleton<UserManager>.Instance.FetchRecommendedToFollow(0, (RecommendedUserDatum[] users) =>
                {
                    LoadRecommendedUsers(users);
                });
        }

        public void OnViewAppear()
        {
            Setup(true);
        }

        public void OnViewDisappear()
        {
            Clear();
        }
    }
}
