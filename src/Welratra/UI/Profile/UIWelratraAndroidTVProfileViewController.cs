/*
 * Profile screen for Android and Fire TV. It reacts to events raised by the shared
 * EditProfileModel and moves between screens through the parent navigation controller. Video
 * clicks start playback and pop back to the master player. User clicks set the target user and
 * open the user profile screen. Follow, block and liked-video removal go to the UserManager.
 * String action IDs return to the stream, sign out behind a waiting screen, or open add-friends.
 * Escape returns to the stream unless it arrives within 0.1 s of the view appearing.
 */
using Framework.EventSystems;
using Framework.UI;
using Welratra.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using Welratra.UI.Loading;
using Welratra.UI.Feed;
using Welratra.Model;

namespace Welratra.UI.Profile
{
    public class UIWelratraAndroidTVProfileViewController : Framework.UI.UIViewController
        , IActionWithIDEventHandler
    {
        [SerializeField] private UIWelratraMasterPlayerViewController m_MasterPlayerViewController = default;
        [SerializeField] private UIWelratraWaitingViewController m_WaitingViewController = default;
        [SerializeField] private UIWelratraAddFriendsViewController m_AddFriendsViewController = default;
        [Space]
        [SerializeField] private UIWelratraUserProfileViewController m_UserProfileViewController = default;

        const string STREAM_VIEW = "STREAM_VIEW";
        const string SIGN_OUT = "SIGN_OUT";
        const string ADD_FRIENDS = "ADD_FRIENDS";

        protected  override void Awake() {
            base.Awake();

            // These subscriptions are made once in Awake and stay for the controller's lifetime,
            // so the handlers run whenever the model raises these events.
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
            // Records the appear time so that Update can ignore an Escape press arriving in the
            // same moment the view appears.
            SimpleSingleton<PlayerModel>.Instance.LastEscPressTime = Time.time;
            SimpleSingleton<EditProfileModel>.Instance.OnViewAppear?.Invoke();
        }

        public override void OnViewDidDisappear()
        {
        }

        /// <summary>
        /// Playback starts before the navigation pops back to the master player. The liked flag is
        /// then set on the model for the player side to read.
        /// </summary>
        void OnLikedVideoClicked(string id)
        {
            Singleton<UserManager>.Instance.PlayVideo(id);
            (ParentViewController as UINavigationController).PopTo(m_MasterPlayerViewController);
            SimpleSingleton<EditProfileModel>.Instance.IsLikedButtonPressed = true;
        }

        /// <summary>
        /// Pops to the master player first and then asks the UserManager to play the video from
        /// that user's channel.
        /// </summary>
        void OnChannelVideoClicked(User user, string id)
        {
            (ParentViewController as UINavigationController).PopTo(m_MasterPlayerViewController);
            Singleton<UserManager>.Instance.PlayChannelVideo(user, id);
        }

        void OnLikedVideoRemoved(Clip clip)
        {
            // A null clip is ignored. Otherwise the clip is unboosted locally, an unboost is
            // logged with its duration, it is removed from the liked list, and the current
            // stream's clip model is told that the same id is no longer boosted.
            if (clip != null)
            {
                clip.isBoosted = false;
                // Reads clip.duration.Value, so a clip arriving here is expected to have a
                // duration.
                Singleton<WelratraLoggers>.Instance.ClipLogger.Log("unboost", clip, null, clip.duration.Value, 0);
                Singleton<UserManager>.Instance.RemoveLikedVideo(clip);
                Singleton<SessionManager>.Instance.CurrentSession.Stream.GetClipModel.SetClipBoosted(clip.id, false);
            }
        }

        void OnRecommendedUserClicked(int id)
        {
            // A new empty TargetUsers stack starts a fresh chain of profile views from this screen
            // before the user profile controller is shown.
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = id;
            SimpleSingleton<EditProfileModel>.Instance.TargetUsers = new System.Collections.Generic.Stack<User>();
            ParentViewController.Show(m_UserProfileViewController);

        }

        void OnFollowedUserClicked(int playerId)
        {
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = playerId;
            SimpleSingleton<EditProfileModel>.Instance.TargetUsers = new System.Collections.Generic.Stack<User>();
            ParentViewController.Show(m_UserProfileViewController);
        }

        /// <summary>
        /// Unlike the other user clicks, this one keeps the existing TargetUsers stack and asks the
        /// already-linked user profile controller to redisplay its data instead of showing it
        /// again.
        /// </summary>
        void OnFollowedSubUserClicked(int playerId)
        {
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = playerId;
            m_UserProfileViewController.DisplayOtherUserData();
        }

        void OnRecommendedUserFollowToggled(int playerId, bool isOn)
        {
            // isOn false leads to AddFollow and true leads to RemoveFollow. The callback results
            // are only logged.
            if (isOn == false)
            {
                Singleton<UserManager>.Instance.AddFollow(0, playerId, (isAddedFollow) => {
                    Debug.Log(isAddedFollow);
                });
            }
            else
            {

                Singleton<UserManager>.Instance.RemoveFollow(0, playerId, (isRemovedFollow) => {
                    Debug.Log(isRemovedFollow);
                });
            }
        }

        void OnUserBlocked(int playerId, bool isBlocked)
        {
            // Passes the requested blocked state straight through to the UserManager, and only
            // logs the callback result.
            Singleton<UserManager>.Instance.SetBlocked(0, playerId, isBlocked, (isUserBlocked) =>
            {
                Debug.Log(isUserBlocked);
            });
        }


        void OnStreamView()
        {
            (ParentViewController as UINavigationController).Pop();
        }

        void OnLogout(Error error)
        {
            // Unsubscribes itself first, so this one-shot handler runs only for the logout that
            // OnSignOut started.
            SimpleSingleton<EditProfileModel>.Instance.onLogout -= OnLogout;

            // The waiting screen shown during sign-out is dismissed whether or not logout failed.
            // Only a successful logout also pops back to the master player.
            ParentViewController.DismissPresented();

            if (error == null)
            {
                (ParentViewController as UINavigationController).PopTo(m_MasterPlayerViewController);
            }
        }

        void OnSignOut()
        {
            // The handler is attached before LogOut is called, so it is in place even if the model
            // raises onLogout during that call.
            ParentViewController.Show(m_WaitingViewController);
            SimpleSingleton<EditProfileModel>.Instance.onLogout += OnLogout;
            SimpleSingleton<EditProfileModel>.Instance.LogOut();
        }

        void OnAddFriends()
        {
            ParentViewController.Show(m_AddFriendsViewController);
        }

        /// <summary>
        /// Matches the UI action ID against the three known IDs. Any other ID is ignored.
        /// </summary>
        public void OnActionWithID(string id, WDBaseEventData data)
        {
            if (id == STREAM_VIEW)
            {
                OnStreamView();
                return;
            }
            if (id == SIGN_OUT)
            {
                OnSignOut();
                return;
            }
            if (id == ADD_FRIENDS)
            {
                OnAddFriends();
                return;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidTvChecker.IsAndroidOrFireTv())
            {
                // An Escape press within 0.1 s of the time stored in LastEscPressTime is ignored.
                if (Time.time - PlayerModel.Instance.LastEscPressTime < 0.1f)
                {
                    return;
                }

                // Without a parent controller there is nothing to pop, so Escape is ignored.
                if (ParentViewController == null)
                {
                    return;
                }

                OnActionWithID(STREAM_VIEW, null);
            }
        }
    }
}
