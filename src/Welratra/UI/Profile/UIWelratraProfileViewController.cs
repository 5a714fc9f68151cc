/*
 * Main profile screen that routes profile model events and button actions into navigation and user
 * manager calls. Awake subscribes handlers to the model's events for liked and channel video
 * clicks, liked video removal, recommended and followed user clicks, follow toggles and blocking.
 * Video clicks pop back to the master player and then start playback, user clicks open the user
 * profile screen, and follow and block changes go to the user manager with callbacks that only log
 * the result. On Android or Fire TV the Escape key acts as the stream view button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Framework.EventSystems;
using Framework.UI;
using Welratra.Analytics;

namespace Welratra.UI.Profile
{
    public class UIWelratraProfileViewController : UIViewController, IActionWithIDEventHandler
    {
        const string EDIT_PROFILE = "EDIT_PROFILE";
        const string STREAM_VIEW = "STREAM_VIEW";
        const string ADD_FRIENDS = "ADD_FRIENDS";

        [Space]
        [SerializeField]        
        private UIWelratraEditProfileViewController m_EditProfileViewController;
        [SerializeField]
        private UIWelratraMasterPlayerViewController m_MasterPlayerViewController;
        [SerializeField]
        private UIWelratraAddFriendsViewController m_AddFriendsViewController;

        [Space]
        [SerializeField]
        private UIWelratraUserProfileViewController m_UserProfileViewController;

        /// <summary>
        /// Subscribing in Awake attaches all eight handlers as soon as the object loads, before it
        /// is first shown; none are removed in this class.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SimpleSingleton<EditProfileModel>.Instance.OnLikedVideoClicked += OnLikedVideoClicked;
            SimpleSingleton<EditProfileModel>.Instance.OnChannelVideoClicked += OnChannelVideoClicked;
            SimpleSingleton<EditProfileModel>.Instance.OnLikedVideoRemoved += OnLikedVideoRemoved;
            SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserClicked += OnRecommendedUserClicked;
            SimpleSingleton<EditProfileModel>.Instance.OnFollowedUserClicked += OnFollowedUserClicked;
            SimpleSingleton<EditProfileModel>.Instance.OnFollowedSubUserClicked += OnFollowedSubUserClicked;
            SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserFollowToggled += OnRecommendedUserFollowToggled;
            SimpleSingleton<EditProfileModel>.Instance.OnUserBlocked += OnUserBlocked;
        }

        public override void OnViewWillAppear()
        {
            // Raises the model's appear event, if anything listens, so listening views can refresh
            // before this screen shows.
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear?.Invoke();
        }

        public override void OnViewDidDisappear()
        {
        }

        /// <summary>
        /// Pops first, then plays, so playback starts with the master player on top.
        /// </summary>
        private void OnLikedVideoClicked(string id)
        {
           (this.ParentViewController as Framework.UI.UINavigationController).PopTo(m_MasterPlayerViewController);
           Singleton<UserManager>.Instance.PlayVideo(id);
        }

        private void OnChannelVideoClicked(User user, string id)
        {
            (this.ParentViewController as Framework.UI.UINavigationController).PopTo(m_MasterPlayerViewController);
            Singleton<UserManager>.Instance.PlayChannelVideo(user, id);
        }

        /// <summary>
        /// A null clip is ignored. Otherwise the clip is marked unboosted, logged as an unboost
        /// using clip.duration.Value, which needs the duration to have a value, removed from the
        /// liked list and unboosted by id in the current session's stream clip model.
        /// </summary>
        private void OnLikedVideoRemoved(Clip clip)
        {
            if (clip != null)
            {
                clip.isBoosted = false;
                Singleton<WelratraLoggers>.Instance.ClipLogger.Log("unboost", clip, null, clip.duration.Value, 0, true);
                Singleton<UserManager>.Instance.RemoveLikedVideo(clip);
                Singleton<SessionManager>.Instance.CurrentSession.Stream.GetClipModel.SetClipBoosted(clip.id, false);
            }
        }

        void OnEditProfile()
        {
            ParentViewController.Show(m_EditProfileViewController);
        }

        void OnStreamView()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).Pop();
        }

        void OnAddFriends()
        {
            ParentViewController.Show(m_AddFriendsViewController);
        }

        /// <summary>
        /// A new empty stack discards any history of visited profiles, so the user profile screen
        /// starts a fresh back trail; the followed user handler below does the same.
        /// </summary>
        void OnRecommendedUserClicked(int id)
        {
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = id;
            SimpleSingleton<EditProfileModel>.Instance.TargetUsers = new Stack<User>();
            ParentViewController.Show(m_UserProfileViewController);
        }

        void OnFollowedUserClicked(int playerId)
        {
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = playerId;
            SimpleSingleton<EditProfileModel>.Instance.TargetUsers = new Stack<User>();
            ParentViewController.Show(m_UserProfileViewController);
        }

        /// <summary>
        /// Stays within the user profile screen already shown: only the id changes and the view
        /// redraws, without showing a new screen or resetting TargetUsers.
        /// </summary>
        void OnFollowedSubUserClicked(int playerId)
        {
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = playerId;
            m_UserProfileViewController.DisplayOtherUserData();
        }

        /// <summary>
        /// isOn false adds a follow and isOn true removes one; both callbacks only log the result.
        /// </summary>
        void OnRecommendedUserFollowToggled(int playerId, bool isOn)
        {
            if(!isOn)
            {
                Singleton<UserManager>.Instance.AddFollow(0, playerId, isAddedFollow =>
                {
                    Debug.Log(isAddedFollow);
                });
            }
            else
            {
                Singleton<UserManager>.Instance.RemoveFollow(0, playerId, isRemovedFollow =>
                {
                    Debug.Log(isRemovedFollow);
                });
            }
        }

        void OnUserBlocked(int playerId, bool isBlocked)
        {
            Singleton<UserManager>.Instance.SetBlocked(0, playerId, isBlocked, isUserBlocked =>
            {
                Debug.Log(isUserBlocked);
            });
        }

        /// <summary>
        /// Forces portrait except on Android TV or Fire TV, which keep their orientation.
        /// </summary>
        public override void OnViewDidAppear()
        {
            if(!AndroidTvChecker.IsAndroidOrFireTv())
            Screen.orientation = ScreenOrientation.Portrait;
        }       

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case EDIT_PROFILE:
                    OnEditProfile();
                    break;

                case STREAM_VIEW:
                    OnStreamView();
                    break;

                case ADD_FRIENDS:
                    OnAddFriends();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Escape is polled each frame and, only on TV devices, behaves like the stream view
        /// button, popping this screen.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidTvChecker.IsAndroidOrFireTv())
            {
                OnActionWithID(STREAM_VIEW, null);
            }
        }
    }
}
