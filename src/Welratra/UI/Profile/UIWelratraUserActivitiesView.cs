/*
 * Shows the profile's activity feed, one row per user activity, each with the acting user's avatar
 * and a video thumbnail. Setup fetches the full activity list once and keeps it in
 * loadedUserActivities. Rows are then added in pages of numberOfItemsToLoad: the first page right
 * away, and each later page when the scroll view nears its bottom and delayBetweenLoads seconds
 * have passed since the last page. Rows are built one after another: each row waits for its user's
 * details before it loads the thumbnail and attaches its click handlers. Clicks forward a user id
 * or a video file name to the delegates registered in Start.
 */
using Framework.EventSystems;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Threading.Tasks;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using Framework.UI;
using Welratra.Extensions;
using SRF;
using SRF.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserActivitiesView : UIView
    {
        /// <summary>
        /// Receive the clicked user's id (-1 when the activity has no user) and the file name taken
        /// from the clicked activity's action url.
        /// </summary>
        private Action<int> onUserClickedAction;
        private Action<string> onVideoClickedAction;

        [Space]
        [SerializeField] private int avatarWidth;
        [SerializeField] private int avatarHeight;
        [Space]
        [SerializeField] private int videoThumbnailWidth;
        [SerializeField] private int videoThumbnailHeight;
        [Space]

        [SerializeField] private int numberOfItemsToLoad = 10;
        /// <summary>
        /// Minimum number of seconds between two page loads that the scroll view triggers.
        /// </summary>
        [SerializeField] private float delayBetweenLoads = 5f;

        [Space]
        [SerializeField] private ScrollRect m_UserActivityScrollRect;
        [SerializeField] private UIWelratraUserActivityButtonView m_UserActivityPrefab;
        [SerializeField] private Transform m_UserActivityParent;
        [SerializeField] private CanvasGroup m_NoUserActivityPanel;
        [SerializeField] private CanvasGroup m_LoadingPanel;

        /// <summary>
        /// The full fetched list. readIndices is the offset of the next page to show from it.
        /// </summary>
        private List<UserActivity> loadedUserActivities;
        private int readIndices;

        private float lastLoadTime;

        public class Activity
        {
            public UserActivity userActivity;
            public UIWelratraUserActivityButtonView userActivityButtonView;
        }

        /// <summary>
        /// Activities that already have a row. New activities are checked against it by action url
        /// to avoid duplicate rows.
        /// </summary>
        private List<Activity> activities = new List<Activity>();
        
        public void Start()
        {
            RegisterForCallbacks(SimpleSingleton<EditProfileModel>.Instance.OnFollowedUserClicked, SimpleSingleton<EditProfileModel>.Instance.OnLikedVideoClicked);
            m_UserActivityScrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
        }

        public void OnViewAppear()
        {
            Setup();
        }

        /// <summary>
        /// Loads the next page only while the view is active, unshown items remain, the delay has
        /// passed, and the vertical normalized position is below 0.15, which is near the bottom.
        /// Example with 25 items and a page size of 10: pages cover items 0 to 9, 10 to 19 and 20
        /// to 24, and readIndices reaches 30; because 25 &lt;= 30, no further loads happen.
        /// </summary>
        private void OnScrollRectValueChanged(Vector2 position)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if(loadedUserActivities.Count <= readIndices || Time.time < lastLoadTime + delayBetweenLoads)
            {
                return;
            }
            if(position.y < 0.15f)
            {
                LoadLimitedNumberOfActivities();
            }
        }

        /// <summary>
        /// Resets paging and clears the rows before the fetch, so the loading panel shows on an
        /// empty list. The callback replaces the list with the fetched activities, clears again,
        /// and shows the first page.
        /// </summary>
        private void Setup()
        {
            if (loadedUserActivities == null)
            {
                loadedUserActivities = new List<UserActivity>();
            }
            else
            {
                loadedUserActivities.Clear();
            }
            readIndices = 0;
            Clear();
            DisplayLoadingPanel();
            UserManager.Instance.FetchUserActivities(0, userDetail =>
            {
                Debug.Log("Setup: " + gameObject.name);
                loadedUserActivities = userDetail.activity.ToList();
                Clear();
                LoadLimitedNumberOfActivities();
            });
        }

        private void RegisterForCallbacks(Action<int> userClickedAction, Action<string> videoClickedAction)
        {
            onUserClickedAction += userClickedAction;
            onVideoClickedAction += videoClickedAction;
        }

        protected void DisplayLoadingPanel()
        {
            m_NoUserActivityPanel.alpha = 0;
            m_LoadingPanel.alpha = 1f;
        }

        private void LoadLimitedNumberOfActivities()
        {
            // Skip and Take clamp at the end of the list, so a page past the end yields an empty
            // array.
            LoadActivities(loadedUserActivities.Skip(readIndices).Take(numberOfItemsToLoad).ToArray());
            readIndices += numberOfItemsToLoad;
            lastLoadTime = Time.time;
        }

        /// <summary>
        /// An empty array reaches this point only for the first page, because the scroll handler
        /// never loads past the end. In that case the empty-feed panel is shown.
        /// </summary>
        private async void LoadActivities(UserActivity[] userActivities)
        {
            Debug.Log("#Activity count : " + userActivities.Length);
            if (userActivities.Length == 0)
            {
                m_NoUserActivityPanel.alpha = 1;
                m_LoadingPanel.alpha = 0f;
                return;
            }

            m_NoUserActivityPanel.alpha = 0;
            m_LoadingPanel.alpha = 0;

            foreach (var userActivity in userActivities)
            {
                if (userActivity == null)
                {
                    continue;
                }
                
                if (activities.Find(x => x.userActivity.action.url == userActivity.action.url) != null)
                {
                   continue;
                }
                // Awaiting each row in turn keeps the rows in list order, even though each one
                // waits for a network callback.
                await AddActivity(userActivity);                
            }
            
            var eventData = new WDBaseEventData(gameObject);
            // Fired once all rows of this page have been added, so that layout listeners can
            // refresh.
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => x.OnActionWithID("UIRefresh", eventData));
        }

        private async Task AddActivity(UserActivity userActivity)
        {
            UIWelratraUserActivityButtonView activityButton = Instantiate(m_UserActivityPrefab, m_UserActivityParent);
            // The description is the activity type's enum name followed by a fixed phrase. The
            // title passed here fills the username text, which is replaced by the user's real name
            // once the details arrive.
            string description = userActivity.type.ToString() + " this video";
            activityButton.Initialize(userActivity.action.title, description);
            
            UIURLImage avatarUrlImage = activityButton.avatarURLImage;
            UIURLImage videoUrlImage = activityButton.videoURLImage;
            activityButton.gameObject.SetActive(true);
            
            var isUserLoaded = false;
            
            // A missing user id becomes -1. Such rows skip the user lookup and go straight to the
            // thumbnail.
            var userId = userActivity.user ?? -1;
            if (userId != -1)
            {
                UserManager.Instance.FetchTargetUserDetails(userId, 0, userDetail =>
                {
                    // The flag is set before the null checks, so the wait below ends even when the
                    // details are null or the row is gone.
                    isUserLoaded = true;
                    if (activityButton == null || userDetail == null)
                    {
                        return;
                    }
                    
                    // The name and avatar are taken from the first entry of the returned users
                    // collection.
                    activityButton.usernameText.text = userDetail.users.First().Value.name;
                    activityButton.avatarImage.color = Color.clear;

                    if (avatarUrlImage != null)
                    {
                        avatarUrlImage.OnImageReady = texture =>
                        {
                            if (activityButton.avatarImage == null)
                            {
                                return;
                            }
                            activityButton.avatarImage.texture = texture;
                            activityButton.avatarImage.color = Color.white;

                            UIUtils.FixAspectRatio(activityButton.avatarImage.GetComponent<RectTransform>(),
                                texture.width, texture.height, avatarWidth, avatarHeight);
                        };
                        var user = userDetail.users.First().Value;
                        avatarUrlImage.LoadImage(user.avatar, $"users/{user.id}");
                    }
                });
            }
            else
            {
                isUserLoaded = true;
            }
                
            // Polls once per Task.Yield until the user-details callback has run. If that callback
            // never arrives, this row and every later row of the page stay pending.
            while (!isUserLoaded)
            {
                await Task.Yield();
            }
            // The row may have been destroyed by Clear while this method waited. Unity's null
            // check then stops the method before the destroyed row is used or recorded.
            if (activityButton == null)
            {
                return;
            }
            
            activityButton.videoThumbnail.color = Color.clear;

            if(videoUrlImage != null)
            {
                videoUrlImage.OnImageReady = texture =>
                {
                    if (activityButton.videoThumbnail == null)
                    {
                        return;
                    }
                    activityButton.videoThumbnail.texture = texture;
                    activityButton.videoThumbnail.color = Color.white;

                    UIUtils.FixAspectRatio(activityButton.videoThumbnail.GetComponent<RectTransform>(),
                        texture.width, texture.height, videoThumbnailWidth, videoThumbnailHeight);
                };
                videoUrlImage.LoadImage(userActivity.action.imageURL);
            }

            activityButton.userButton.onClick.AddListener(() =>
            {
                OnUserClickedAction(userActivity.user ?? -1);
            });

            // Only the last path segment of the url is passed; for example, "media/clips/abc.mp4"
            // becomes "abc.mp4".
            activityButton.videoButton.onClick.AddListener(() => { OnVideoClickedAction(System.IO.Path.GetFileName(userActivity.action.url)); });

            activities.Add(new Activity { userActivity = userActivity, userActivityButtonView = activityButton});
        }

        private void OnUserClickedAction(int id)
        {
            onUserClickedAction?.Invoke(id);
        }

        private void OnVideoClickedAction(string video)
        {
            onVideoClickedAction?.Invoke(video);
        }
        
        /// <summary>
        /// Destroys the tracked rows and then every child of the parent. Destruction is deferred to
        /// the end of the frame, so iterating the children while destroying them is fine.
        /// </summary>
        private void Clear()
        {
            foreach (var activity in activities)
            {
                Destroy(activity.userActivityButtonView.gameObject);
            }
            
            foreach (Transform cell in m_UserActivityParent)
            {
                Destroy(cell.gameObject);
            }
            
            activities.Clear();
        }
    }
}
