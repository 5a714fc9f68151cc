/*
 * Builds the profile's list of users recommended to follow, one instantiated row per user. Each
 * time the model raises its appear event, the view waits for a platform-specific condition,
 * fetches the recommended users and rebuilds the rows. Row clicks and follow-toggle changes pass
 * the user id to the delegates registered in Start. After a rebuild, the list tells listeners to
 * refresh its layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Framework.UI;
using UnityEngine;

namespace Welratra.UI.Profile
{
    using Framework.EventSystems;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using DG.Tweening;
    using Welratra.Extensions;
    using Norvanor.UI;

    public class UIWelratraFollowingUsersView : UIView
    {
        [Header("Parameters")]
        [SerializeField] private int avatarWidth;
        [SerializeField] private int avatarHeight;

        [SerializeField] private UIWelratraFollowingUserButtonView m_FollowingUserPrefab;
        [SerializeField] private Transform m_FollowingUserParent;

        /// <summary>
        /// Shown by setting its alpha to 1 when the fetch returns no users, and hidden with alpha 0
        /// otherwise.
        /// </summary>
        [SerializeField] private CanvasGroup m_NoFollowingUserPanel;

        /// <summary>
        /// Multicast delegates filled by RegisterForCallbacks; they receive the id of the user
        /// whose row was clicked or toggled.
        /// </summary>
        private Action<int> onUserClickedAction;
        private Action<int, bool> onUserFollowToggleAction;

        /// <summary>
        /// Pairs a fetched user with the row built for it, so that Clear can destroy the row and
        /// LoadFollowingUsers can detect duplicate ids.
        /// </summary>
        public class FollowingdUser
        {
            public ContextService.RecommendedUserDatum user;
            public UIWelratraFollowingUserButtonView followingUserButtonView;
        }

        private List<FollowingdUser> followingUsers = new List<FollowingdUser>();
        
        public void Start()
        {
            // Registration happens once, in Start, so row actions are forwarded to the shared
            // model's handlers for the whole life of the view.
            RegisterForCallbacks(SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserClicked, SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserFollowToggled);
        }

        protected override void OnViewEnabled()
        {
            // The subscription is removed again in OnViewDisabled, so a view that is enabled and
            // disabled several times holds at most one subscription.
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear += OnViewAppear;
        }

        protected override void OnViewDisabled()
        {
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear -= OnViewAppear;
        }

        /// <summary>
        /// Passing false does nothing; only true clears the rows and fetches the first page (offset
        /// 0) of recommended users.
        /// </summary>
        public void Setup(bool reset)
        {
            if (reset)
            {
                UserManager.Instance.FetchRecommendedToFollow(0, users => LoadFollowingUsers(users));
            }
        }

        private void OnViewAppear()
        {
            // On Android or Fire TV the fetch runs after a fixed 0.1 second delay. Elsewhere it
            // waits until the screen is in LandscapeLeft, so if the orientation never reaches that
            // value, the list is never loaded.
            if (AndroidTvChecker.IsAndroidOrFireTv())
            {
                StartCoroutine(WaitAndDo(0.1f, ()=>Setup(true)));
                return;
            }
            
            StartCoroutine(WaitAndDo(() => Screen.orientation == ScreenOrientation.LandscapeLeft, () => Setup(true)));
        }
        
        /// <summary>
        /// Re-checks the predicate once per frame through WaitUntil, then runs the callback if one
        /// was given.
        /// </summary>
        private IEnumerator WaitAndDo(Func<bool> predicate, Action callback)
        {
            yield return new WaitUntil(predicate);
            if (callback != null)
            {
                callback.Invoke();
            }
        }
        
        private IEnumerator WaitAndDo(float sec, Action callback)
        {
            yield return new WaitForSeconds(sec);
            if (callback != null)
            {
                callback.Invoke();
            }
        }

         private void RegisterForCallbacks(Action<int> userClickedAction, Action<int, bool> userFollowToggleAction)
        {
            onUserClickedAction += userClickedAction;
            onUserFollowToggleAction += userFollowToggleAction;
        }

        /// <summary>
        /// Rebuilds the whole list from scratch: the old rows are cleared first, so a second load
        /// replaces the list rather than adding to it.
        /// </summary>
        private void LoadFollowingUsers(ContextService.RecommendedUserDatum[] users)
        {
            Debug.Log("#Like: users count : " + users.Length);
            Clear();
            if (users.Length == 0)
            {
                m_NoFollowingUserPanel.alpha = 1;
                return;
            }

            m_NoFollowingUserPanel.alpha = 0;     
            SetGridCellSize();       

            foreach (var user in users)
            {
                // Null entries are skipped. A second entry with an id already added is also
                // skipped, so each user id appears only once.
                if (user == null)
                {
                    continue;
                }
                
                if (followingUsers.Find(x => x.user.id == user.id) != null)
                {
                   continue;
                }
                AddFollowingUser(user);
            }

            // Sent after all rows exist, so that layout handlers listening for UIRefresh see the
            // final set of children.
            var eventData = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => x.OnActionWithID("UIRefresh", eventData));
        }

        private void SetGridCellSize()
        {

        }

        /// <summary>
        /// Callers of this public method other than LoadFollowingUsers get no duplicate check and
        /// no change to the empty-panel state.
        /// </summary>
        public void AddFollowingUser(ContextService.RecommendedUserDatum user)
        {
            UIWelratraFollowingUserButtonView followingUserButton = Instantiate(m_FollowingUserPrefab, m_FollowingUserParent);
            followingUserButton.usernameText.text = user.username;
            var avatarUrlImage = followingUserButton.GetComponent<UIURLImage>();
            followingUserButton.gameObject.SetActive(true);

            var rawImage = followingUserButton.avatarImage;
            // The avatar stays transparent until its texture has loaded, so an empty image frame
            // is never shown.
            rawImage.color = Color.clear;

            if (avatarUrlImage != null)
            {
                avatarUrlImage.OnImageReady = texture =>
                {
                    // The callback may fire after the row has been destroyed; Unity's overloaded
                    // null check catches the destroyed image.
                    if (rawImage == null)
                    {
                        return;
                    }
                    rawImage.texture = texture;
                    rawImage.color = Color.white;
                    UIUtils.FixAspectRatio(rawImage.GetComponent<RectTransform>(), 
                        avatarWidth, 
                        avatarHeight, 
                        avatarWidth, avatarHeight);
                };
                avatarUrlImage.LoadImage(user.avatar);
            }

            // Each listener captures this row's user, so a click reports the id of the row that
            // was clicked.
            followingUserButton.followingUserButton.onClick.AddListener(() =>
            {
                OnRecommendedUserClickedAction(user.id);
            });

            followingUserButton.followToggle.onValueChanged.AddListener(isOn =>
            {
                OnRecommendedUserToggleAction(user.id, isOn);
            });

            followingUsers.Add(new FollowingdUser { user = user, followingUserButtonView = followingUserButton});
        }

        private void OnRecommendedUserClickedAction(int id)
        {
            onUserClickedAction?.Invoke(id);
        }

        private void OnRecommendedUserToggleAction(int id, bool isOn)
        {
            onUserFollowToggleAction?.Invoke(id, isOn);
        }

        /// <summary>
        /// Tracked rows are destroyed first, then every remaining child of the parent, so rows
        /// added by any other path are removed too. Destroy takes effect only at the end of the
        /// frame, so enumerating the children while destroying them does not skip any.
        /// </summary>
        public void Clear()
        {
            foreach (var user in followingUsers)
            {
                Destroy(user.followingUserButtonView.gameObject);
            }
            
            foreach (Transform cell in m_FollowingUserParent)
            {
                Destroy(cell.gameObject);
            }
            
            followingUsers.Clear();
        }
    }
}
