/*
 * Base view for grids of user cells. Subclasses register click and follow-toggle delegates, show
 * the loading panel, and pass fetched users to LoadUsers. LoadUsers rebuilds the grid with one
 * cell per distinct user id, and cell clicks and toggle changes then forward that id. After each
 * rebuild, the grid fires a UIRefresh action event so layout listeners can update.
 */
using DG.Tweening;
using Framework.EventSystems;
using Framework.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserGridView : UIView
    {
        /// <summary>
        /// Multicast delegates filled through RegisterForCallbacks; both receive the id of the user
        /// whose cell raised the event.
        /// </summary>
        private Action<int> onUserClickedAction;
        private Action<int, bool> onRecommendedUserFollowToggled;

        [Space]
        [SerializeField] private int avatarWidth;
        [SerializeField] private int avatarHeight;

        [Space]
        [SerializeField] private int cellHeight;
        [SerializeField] private int avatarPadding;

        [Space]
        [SerializeField] private UIWelratraUserButtonView m_UserPrefab;
        [SerializeField] private Transform m_UserParent;
        [SerializeField] private CanvasGroup m_NoUserPanel;
        /// <summary>
        /// The loading panel is shown by DisplayLoadingPanel and hidden by every LoadUsers call,
        /// whether or not it returned users.
        /// </summary>
        [SerializeField] private CanvasGroup m_LoadingPanel;


        public class UserProfile
        {
            public User user;
            public UIWelratraUserButtonView userButtonView;
        }

        /// <summary>
        /// Cells currently shown, paired with their users. Clear destroys them, and LoadUsers uses
        /// the list to skip repeated user ids.
        /// </summary>
        private List<UserProfile> userProfiles = new List<UserProfile>();
        
        protected void RegisterForCallbacks(Action<int> userClickedAction, Action<int, bool> recommendedUserFollowToggled)
        {
            onUserClickedAction += userClickedAction;
            onRecommendedUserFollowToggled += recommendedUserFollowToggled;
        }

        protected void DisplayLoadingPanel()
        {
            m_NoUserPanel.alpha = 0;
            m_LoadingPanel.alpha = 1f;
        }

        /// <summary>
        /// Clears the grid before checking the count, so an empty array leaves no old cells behind
        /// and shows the no-user panel.
        /// </summary>
        protected void LoadUsers(User[] users)
        {
            Debug.Log("#User: profiles count : " + users.Length);
            Clear();
            if (users.Length == 0)
            {
                m_NoUserPanel.alpha = 1f;
                m_LoadingPanel.alpha = 0f;
                return;
            }

            m_NoUserPanel.alpha = 0;
            m_LoadingPanel.alpha = 0;
            SetGridCellSize();

            foreach (var user in users)
            {
                // Null users are skipped, and so is any user whose id already has a cell. For
                // example, ids 3, 5, 3 produce two cells.
                if (user == null)
                {
                    continue;
                }
                
                if (userProfiles.Find(x => x.user.id == user.id) != null)
                {
                   continue;
                }
                AddUser(user);
            }
            
            var eventData = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => x.OnActionWithID("UIRefresh", eventData));
        }

        private void SetGridCellSize()
        {

        }
        
        private void AddUser(User user)
        {
            UIWelratraUserButtonView userButton = Instantiate(m_UserPrefab, m_UserParent);

            // Only the following state counts as followed; every other follow state is passed to
            // Initialize as not following.
            bool followingState = user.followState == Tunable.FollowState.following;

            userButton.Initialize(user.name,
                user.id, 
                followingState);
            var avatarUrlImage = userButton.GetComponent<UIURLImage>();
            userButton.gameObject.SetActive(true);
            // The avatar stays white, so a cell without an avatar url or loader still shows its
            // default image.
            userButton.avatarImage.color = Color.white;

            // Download starts only when the cell has a URL image component and the user has a
            // non-empty avatar url.
            if (avatarUrlImage != null && !string.IsNullOrEmpty(user.avatar))
            {
                avatarUrlImage.OnImageReady = texture =>
                {
                    // The texture may arrive after the cell has been destroyed; Unity's overloaded
                    // null check stops the callback in that case.
                    if (userButton.avatarImage == null)
                    {
                        return;
                    }
                    userButton.avatarImage.texture = texture;
                    UIUtils.FixAspectRatio(userButton.avatarImage.GetComponent<RectTransform>(), 
                        texture.width, 
                        texture.height, 
                        avatarWidth, avatarHeight);
                };
                avatarUrlImage.LoadImage(user.avatar, $"users/{user.id}");
            }

            userButton.userButton.onClick.AddListener(() =>
            {
                OnUserClickedAction(user.id);
            });
            // This listener reports every toggle change, including the one made inside Initialize,
            // unlike the button view's own guarded handler.
            userButton.followToggle.onValueChanged.AddListener(isOn =>
            {
                OnUserFollowedAction(user.id, isOn);
            });

            userProfiles.Add(new UserProfile { user = user, userButtonView = userButton });
        }

        private void OnUserClickedAction(int id)
        {
            onUserClickedAction?.Invoke(id);
        }

        private void OnUserFollowedAction(int id, bool isOn)
        {
            onRecommendedUserFollowToggled?.Invoke(id, isOn);
        }
        
        /// <summary>
        /// Tracked cells are destroyed first, then any remaining children of the parent. Destroy is
        /// deferred to the end of the frame, so the enumeration of children is not disturbed.
        /// </summary>
        protected void Clear()
        {
            foreach (var user in userProfiles)
            {
                Destroy(user.userButtonView.gameObject);
            }
            
            foreach (Transform cell in m_UserParent)
            {
                Destroy(cell.gameObject);
            }
            
            userProfiles.Clear();
        }
    }
}
