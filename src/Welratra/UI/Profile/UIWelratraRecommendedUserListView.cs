/*
 * Builds a list of recommended-user rows from an array of user data, with one instantiated
 * button-view prefab per user. Row clicks and follow-toggle changes are reported by user id
 * through callbacks that a subclass registers. LoadRecommendedUsers clears earlier rows, switches
 * between loading, empty and filled states through the alpha of two CanvasGroups, and fires a
 * UIRefresh action event when done.
 */
using System;
using System.Collections.Generic;
using static ContextService;
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraRecommendedUserListView : UIView
    {
        [Header("Parameters")]
        [SerializeField] private int avatarWidth;
        [SerializeField] private int avatarHeight;

        [Space]
        [SerializeField] private UIWelratraRecommendedUserButtonView m_RecommendedUserPrefab;
        [SerializeField] private Transform m_RecommendedUserParent;

        [SerializeField] private CanvasGroup m_NoRecommendedUserPanel;
        [SerializeField] private CanvasGroup m_LoadingPanel;

        /// <summary>
        /// These are multicast delegates: each RegisterForCallbacks call adds to them, so
        /// registering twice runs every handler twice.
        /// </summary>
        private Action<int> onUserClickedAction;
        private Action<int, bool> onUserFollowToggleAction;

        protected void RegisterForCallbacks(Action<int> userClickedAction, Action<int, bool> userFollowToggleAction)
        {
            onUserClickedAction += userClickedAction;
            onUserFollowToggleAction += userFollowToggleAction;
        }

        /// <summary>
        /// Hides the empty-state panel and shows the loading panel; only alpha changes, so their
        /// other CanvasGroup settings stay as they are.
        /// </summary>
        protected void DisplayLoadingPanel()
        {
            m_NoRecommendedUserPanel.alpha = 0;
            m_LoadingPanel.alpha = 1;
        }

        /// <summary>
        /// Skips null entries and any user whose id is already listed. Because Clear runs first,
        /// repeated ids within one array produce a single row.
        /// </summary>
        protected void LoadRecommendedUsers(RecommendedUserDatum[] users)
        {
            Debug.Log("#Like: clips count : " + users.Length);

            Clear();

            if (users.Length == 0)
            {
                m_NoRecommendedUserPanel.alpha = 1;
                m_LoadingPanel.alpha = 0;
                return;
            }

            m_NoRecommendedUserPanel.alpha = 0;
            m_LoadingPanel.alpha = 0;

            SetGridCellSize();

            foreach (var user in users)
            {
                if (user == null)
                    continue;

                if (recommendedUsers.Find(x => x.user.id == user.id) != null)
                    continue;

                AddRecommendedUser(user);
            }

            // Notifies IActionWithIDEventHandler listeners with the action id UIRefresh once all
            // rows have been instantiated.
            var eventData = new Framework.EventSystems.WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => x.OnActionWithID("UIRefresh", eventData));
        }

        private void SetGridCellSize()
        {
        }

        public void AddRecommendedUser(RecommendedUserDatum user)
        {
            var userButtonView = Instantiate(m_RecommendedUserPrefab, m_RecommendedUserParent);
            userButtonView.titleText.text = user.name;
            userButtonView.usernameText.text = user.username;
            
            var userImage = userButtonView.GetComponent<UIURLImage>();
            userButtonView.gameObject.SetActive(true);

            RawImage avatarRawImage = userButtonView.avatarImage;
            // The avatar stays transparent until its texture arrives, then turns white and is
            // fitted to avatarWidth by avatarHeight.
            avatarRawImage.color = Color.clear;

            if (userImage != null)
            {
                userImage.OnImageReady = (Texture2D texture) =>
                {
                    // Clear may destroy the row before the image loads, and Unity's null check on
                    // the destroyed RawImage then ends the callback.
                    if(avatarRawImage == null)
                        return;
                    avatarRawImage.texture = texture;
                    avatarRawImage.color = Color.white;
                    UIUtils.FixAspectRatio(avatarRawImage.GetComponent<RectTransform>(), avatarWidth, avatarHeight, avatarWidth, avatarHeight);
                };

                userImage.LoadImage(user.avatar, string.Format("users/{0}", user.id), true);
            }

            userButtonView.recommendedUserButton.onClick.AddListener(() =>
            {
                OnRecommendedUserClickedAction(user.id);
            });

            // The toggle is on when followed is 0. isOn is set before the listener is added, so
            // this initial value does not raise the follow callback.
            userButtonView.followToggle.isOn = user.followed == 0;
            userButtonView.followToggle.onValueChanged.AddListener((bool isOn) =>
            {
                OnRecommendedUserAddAction(user.id, isOn);
            });

            recommendedUsers.Add(new RecommendedUser()
            {
                user = user,
                recommendedUserButtonView = userButtonView
            });
        }

        private void OnRecommendedUserClickedAction(int id)
        {
            onUserClickedAction?.Invoke(id);
        }

        private void OnRecommendedUserAddAction(int id, bool isOn)
        {
            onUserFollowToggleAction?.Invoke(id, isOn);
        }

        /// <summary>
        /// Destroys the tracked rows and then every child under the parent, including children not
        /// in the list. Destroy takes effect at the end of the frame, while the list is emptied
        /// straight away.
        /// </summary>
        protected void Clear()
        {
            foreach (var recommendedUser in recommendedUsers)
            {
                Destroy(recommendedUser.recommendedUserButtonView.gameObject);
            }

            foreach(Transform child in m_RecommendedUserParent)
                Destroy(child.gameObject);
            recommendedUsers.Clear();
        }

        /// <summary>
        /// Pairs a user's data with its row so that duplicates can be found by id and rows
        /// destroyed in Clear.
        /// </summary>
        private class RecommendedUser
        {
            public RecommendedUserDatum user;
            public UIWelratraRecommendedUserButtonView recommendedUserButtonView;
        }

        private List<RecommendedUser> recommendedUsers = new List<RecommendedUser>();
    }
}
