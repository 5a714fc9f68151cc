/*
 * Grid of users followed by EditProfileModel.TargetUserId. It is refetched and rebuilt each time
 * OnViewAppear runs, and clicks are routed to the model's followed-user or followed-sub-user
 * handler.
 */
using UnityEngine;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraFollowedUsersGridView : UIWelratraUserGridView
    {
        [Header("Parameters")]
        [SerializeField] bool isSubUser;

        void Start()
        {
            // The inspector flag picks the click handler; both choices use the same follow-toggle
            // handler.
            if (isSubUser)
            {
                RegisterForCallbacks(EditProfileModel.Instance.OnFollowedSubUserClicked, EditProfileModel.Instance.OnRecommendedUserFollowToggled);
            }
            else
            {
                RegisterForCallbacks(EditProfileModel.Instance.OnFollowedUserClicked, EditProfileModel.Instance.OnRecommendedUserFollowToggled);
            }
        }

        void Setup()
        {
            // Empties the grid and shows the loading panel before the fetch, so old users are not
            // shown while loading.
            Clear();
            DisplayLoadingPanel();

            // Fetches with a first argument of 0 for the current target user, and fills the grid
            // in the callback.
            UserManager.Instance.FetchFollowedUsers(0, EditProfileModel.Instance.TargetUserId, (users) =>
            {
                Debug.Log($"Setup: {gameObject.name}");

                LoadUsers(users);
            });
        }

        public void OnViewAppear() => Setup();
    }
}
