/*
 * Shows another user's profile: on enable or on DisplayOtherUserData it resets the scroll view and
 * fields, selects the first tab, then asks UserManager for the target user's details and fills
 * name, bio, avatar, follow state and the first channel clip from the reply. Follow, block and
 * channel-play actions go out through delegates taken from the shared EditProfileModel in Start,
 * and they read the target id and user from that model when clicked. The tab toggles switch
 * between the channel-videos list and the followed-users grid, and whichever is shown sets the
 * main scroll content's height. A scroll listener pins the tab bar below the header as the page
 * scrolls.
 */
using DG.Tweening;
using Framework.UI;
using Welratra.Component.Share;
using Welratra.ExceptionHandler;
using System;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserProfileView : UIView
    {
        /// <summary>
        /// Holds the digit parsed from the last selected tab toggle's name; stays -1 until a tab
        /// toggle is first switched on, since ResetToFirstTab does not set it.
        /// </summary>
        private int activeToggleIndex = -1;

        [Header("Links")]
        [SerializeField] private Text m_Username = default;
        [SerializeField] private TextMeshProUGUI m_UsersName = default;
        [SerializeField] private TextMeshProUGUI m_Description = default;
        [SerializeField] private RawImage m_ProfilePicture = default;

        [Space]
        [SerializeField] private Text m_BackButtonText = default;

        [Space]
        [SerializeField] private Button m_PlayChannelButton = default;
        [SerializeField] private Button m_UserOptionsButton = default;
        [SerializeField] private UIWelratraUserProfileOptionsView m_UserOptionsPanel = default;

        [Space]
        [SerializeField] private Texture m_ProfilePicturePlaceholder = default;
        [SerializeField] private Toggle m_FollowToggle = default;

        [Space]
        [SerializeField] private ToggleGroup m_TabToggleGroup = default;
        [SerializeField] private Toggle[] m_TabToggles = default;
        [SerializeField] private UIWelratraUserChannelVideosListView m_ChannelVideosView = default;
        [SerializeField] private UIWelratraFollowedUsersGridView m_FollowedUsersView = default;

        [Space]
        [SerializeField] private ContentSizeFitterHelper m_ChannelVideosSizeFitterHelper = default;
        [SerializeField] private ContentSizeFitterHelper m_FollowedUsersSizeFitterHelper = default;

        [Space]
        [SerializeField] private ScrollRect m_MainScrollRect = default;
        [SerializeField] private RectTransform m_MainViewport = default;
        [SerializeField] private RectTransform m_MainContent = default;
        [SerializeField] private RectTransform m_PanelHeaderRectTransform = default;
        [SerializeField] private RectTransform m_PanelTabsRectTransform = default;
        /// <summary>
        /// Found by name on every enable; OnScrollRectPositionUpdate divides by its scale, so an
        /// object named "Canvas-Window" must exist before the page is scrolled.
        /// </summary>
        private RectTransform windowCanvasRectTransform;

        /// <summary>
        /// Filled from EditProfileModel in Start; invoked with the target user id and the requested
        /// follow or block state.
        /// </summary>
        private Action<int, bool> onUserFollowToggleAction;
        private Action<int, bool> onUserBlockAction;
        public Action<User, string> onChannelVideoClicked;

        /// <summary>
        /// False while UpdateFollowToggle writes the toggle, so that write is not reported as a
        /// follow request; also false from Setup until the details reply arrives, so FollowUser
        /// ignores earlier toggle changes.
        /// </summary>
        private bool isInitialized;
        private bool isFollowing;
        private bool isBlocked;
        /// <summary>
        /// Id of the first clip in the last details reply, or null when the reply had no clips;
        /// read when the play button is clicked.
        /// </summary>
        private string channelVideoId;

        /// <summary>
        /// Local y of the tab bar, captured in Start before any scrolling; the scroll handler uses
        /// it both as an offset and as the tab bar's resting position.
        /// </summary>
        private float initialY;

        private void Start()
        {
            base.Start();

            // The model's handlers are added once, in Start, so each delegate calls them once per
            // event.
            RegisterForCallbacks(SimpleSingleton<EditProfileModel>.Instance.OnRecommendedUserFollowToggled,
                                 SimpleSingleton<EditProfileModel>.Instance.OnUserBlocked,
                                 SimpleSingleton<EditProfileModel>.Instance.OnChannelVideoClicked);

            m_UserOptionsButton.onClick.AddListener(() => OnUserOptionsAction(SimpleSingleton<EditProfileModel>.Instance.TargetUserId));
            m_PlayChannelButton.onClick.AddListener(() => OnChannelVideoClicked(SimpleSingleton<EditProfileModel>.Instance.TargetUser, channelVideoId));
            m_FollowToggle.onValueChanged.AddListener(OnFollowToggleValueChanged);

            initialY = m_PanelTabsRectTransform.localPosition.y;

            m_MainScrollRect.onValueChanged.AddListener(OnScrollRectPositionUpdate);
        }

        public void DisplayOtherUserData()
        {
            // Scrolls to the top and stretches the viewport over its parent with zero offsets, so
            // each display starts from the same layout.
            m_MainScrollRect.verticalNormalizedPosition = 1f;
            m_MainViewport.anchorMin = Vector2.zero;
            m_MainViewport.anchorMax = new Vector2(1f, 1f);
            m_MainViewport.offsetMin = Vector2.zero;
            m_MainViewport.offsetMax = Vector2.zero;

            windowCanvasRectTransform = GameObject.Find("Canvas-Window")?.GetComponent<RectTransform>();

            Setup();
        }

        /// <summary>
        /// Clears the old data, then requests fresh details; the play button stays disabled and
        /// FollowUser stays blocked until the reply arrives and UpdateFollowToggle runs.
        /// </summary>
        private void Setup()
        {
            ResetFieldValues();
            ResetToFirstTab();

            m_PlayChannelButton.interactable = false;

            isInitialized = false;
            isFollowing = false;
            isBlocked = false;
            channelVideoId = "";

            // The back label names the user on top of the model's TargetUsers stack before this
            // profile is pushed, or falls back to a plain label when the stack is missing or
            // empty.
            if (SimpleSingleton<EditProfileModel>.Instance.TargetUsers == null || SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Count == 0)
            {
                m_BackButtonText.text = "< Back";
            }
            else
            {
                m_BackButtonText.text = "< " + SimpleSingleton<EditProfileModel>.Instance.TargetUsers.Peek().username;
            }

            Singleton<UserManager>.Instance.FetchTargetUserDetails(SimpleSingleton<EditProfileModel>.Instance.TargetUserId, 0, userDetail =>
            {
                if (userDetail != null)
                {
                    if (userDetail.users.Count > 0)
                    {
                        // Picks the entry whose id equals userDetail.user; First throws if the
                        // users map holds no such entry.
                        var targetUser = userDetail.users.First(firstUser => firstUser.Value.id == userDetail.user).Value;
                        SetFieldValues(targetUser);

                        SimpleSingleton<EditProfileModel>.Instance.TargetUser = targetUser;

                        // Pushing after the back label is set means that, unless the stack changes
                        // elsewhere, the next profile opened shows this user's name on its back
                        // label.
                        SimpleSingleton<EditProfileModel>.Instance.TargetUsers?.Push(targetUser);
                        Singleton<UserManager>.Instance.ChannelVideos = userDetail.clips.Values.ToArray();
                        // FirstOrDefault with ?. gives null when the reply has no clips; the play
                        // button is enabled anyway.
                        channelVideoId = Singleton<UserManager>.Instance.ChannelVideos.FirstOrDefault()?.id;

                        m_PlayChannelButton.interactable = true;
                    }
                }
                else
                {
                    Debug.LogError("UIWelratraUserProfileView: userDetail is null");
                }
                // Runs for null replies too: the toggle goes on only when details arrived and
                // their followers lack the primary user's id, otherwise off; in both cases this
                // re-enables FollowUser.
                UpdateFollowToggle(userDetail != null && !userDetail.followers.Contains(Singleton<UserManager>.Instance.PrimaryUserID));
            });

            // Keeps the username label in step with later name changes reported by the model.
            SimpleSingleton<EditProfileModel>.Instance.onNameChanged += (username) => m_Username.text = username;
        }

        protected override void OnViewEnabled()
        {
            m_MainScrollRect.verticalNormalizedPosition = 1f;
            m_MainViewport.anchorMin = Vector2.zero;
            m_MainViewport.anchorMax = new Vector2(1f, 1f);
            m_MainViewport.offsetMin = Vector2.zero;
            m_MainViewport.offsetMax = Vector2.zero;

            windowCanvasRectTransform = GameObject.Find("Canvas-Window")?.GetComponent<RectTransform>();

            Setup();
        }

        // TOGGLE

        public async void OnTabToggleClicked(bool isOn)
        {
            if (!isOn)
            {
                return;
            }

            await Task.Yield(); // Needed to check on the next frame

            // Expects at least one active toggle in the group. Only the last character of its name
            // is parsed, so "Tab1" gives 1, a two-digit suffix such as "Tab12" gives 2, and a
            // non-digit ending leaves 0 from TryParse.
            string activeToggle = m_TabToggleGroup.ActiveToggles().ToArray()[0].name;
            int.TryParse(activeToggle[(activeToggle.Length - 1)..], out activeToggleIndex);
            EnableTab(activeToggleIndex);
        }

        /// <summary>
        /// Shows one of the two tab views and sends only that view's height changes to
        /// OnContentHeightChange; indexes other than 0 and 1 do nothing.
        /// </summary>
        private async void EnableTab(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    m_ChannelVideosView.gameObject.SetActive(true);
                    m_FollowedUsersView.gameObject.SetActive(false);
                    m_ChannelVideosView.OnViewAppear();

                    // Subscribing this helper and clearing the other keeps the content height tied
                    // to the visible list only.
                    m_ChannelVideosSizeFitterHelper.OnHeightChange += OnContentHeightChange;
                    m_FollowedUsersSizeFitterHelper.ClearInvocationList();

                    // After one yield the list has had a frame to lay out, so its current Height
                    // is applied even if no change event fires.
                    await Task.Yield();
                    OnContentHeightChange(m_ChannelVideosSizeFitterHelper.Height);
                    break;

                case 1:
                    m_ChannelVideosView.gameObject.SetActive(false);
                    m_FollowedUsersView.gameObject.SetActive(true);
                    m_FollowedUsersView.OnViewAppear();

                    m_ChannelVideosSizeFitterHelper.ClearInvocationList();
                    m_FollowedUsersSizeFitterHelper.OnHeightChange += OnContentHeightChange;

                    await Task.Yield();
                    OnContentHeightChange(m_FollowedUsersSizeFitterHelper.Height);
                    break;

                default:
                    break;
            }
        }

        private void RegisterForCallbacks(Action<int, bool> userFollowToggleAction, Action<int, bool> userBlockedAction, Action<User, string> channelVideoClicked)
        {
            onUserFollowToggleAction += userFollowToggleAction;
            onUserBlockAction += userBlockedAction;
            onChannelVideoClicked += channelVideoClicked;
        }

        /// <summary>
        /// Sets isOn so that only the first toggle is on, then shows the first tab directly rather
        /// than waiting for a toggle event.
        /// </summary>
        private void ResetToFirstTab()
        {
            for (int i = 0; i < m_TabToggles.Length; i++)
            {
                m_TabToggles[i].isOn = i == 0;
            }
            EnableTab(0);
        }

        /// <summary>
        /// Blank labels and the placeholder picture keep the previous user's data off screen while
        /// the new details load.
        /// </summary>
        private void ResetFieldValues()
        {
            m_Username.text = "";
            m_UsersName.text = "";
            m_Description.text = "";
            m_ProfilePicture.texture = m_ProfilePicturePlaceholder;
        }

        /// <summary>
        /// Null or empty strings become empty labels. The avatar callback is assigned, not added,
        /// so only the latest load writes the texture; a null texture leaves the picture unchanged,
        /// which after ResetFieldValues is the placeholder.
        /// </summary>
        private void SetFieldValues(User userItem)
        {
            if (userItem == null)
            {
                return;
            }

            m_Username.text = !string.IsNullOrEmpty(userItem.username) ? userItem.username : "";
            m_UsersName.text = !string.IsNullOrEmpty(userItem.name) ? userItem.name : "";
            m_Description.text = !string.IsNullOrEmpty(userItem.bio) ? userItem.bio : "";

            if (!string.IsNullOrEmpty(userItem.avatar))
            {
                var image = m_ProfilePicture.GetComponent<UIURLImage>();
                image.OnImageReady = texture =>
                {
                    if (texture != null)
                    {
                        m_ProfilePicture.texture = texture;
                    }
                };
                image.LoadImage(userItem.avatar);
            }
            else
            {
                m_ProfilePicture.texture = m_ProfilePicturePlaceholder;
            }
        }

        /// <summary>
        /// Builds the four option labels from the current block and follow state and pairs each
        /// with its action in the same order; the block and follow actions pass the negation of the
        /// stored state, so choosing one flips it.
        /// </summary>
        private void OnUserOptionsAction(int id)
        {
            m_UserOptionsPanel.Show("Share Profile",
                                    !isBlocked ? "Block" : "Unblock",
                                    "Report...",
                                    !isFollowing ? "Unfollow " + m_Username.text : "Follow " + m_Username.text,
                                    () => ShareUser(),
                                    () => BlockUser(id, !isBlocked),
                                    () => ReportUser(id),
                                    () => FollowUser(id, !isFollowing));
        }

        private void OnChannelVideoClicked(User user, string id)
        {
            onChannelVideoClicked.Invoke(user, id);
        }

        // ACTIONS

        private void ShareUser()
        {
            // Get the User
            User targetUser = SimpleSingleton<EditProfileModel>.Instance.TargetUser;

            // Create the object for sharing the music video
            ShareableItem shareableItem = ShareableItem.GetShareableUserItem(targetUser);

            // NOTE: Branch-based user sharing
            // Create the ShareableData object
            try
            {
                // Describes the user for Branch, using the id as canonical identifier, the name as
                // title, the username as description and the avatar as image.
                BranchUniversalObject buo = new BranchUniversalObject();
                buo.contentIndexMode = 1;
                buo.canonicalIdentifier = targetUser.id.ToString();
                buo.title = targetUser.name;
                buo.contentDescription = targetUser.username;
                buo.imageUrl = targetUser.avatar;

                BranchLinkProperties linkProperties = new BranchLinkProperties();
                linkProperties.feature = "sharing";

                // The URL arrives in a callback. Only a non-null URL is attached, shared and
                // logged as a "shared" event; an error, or the case where neither value is set, is
                // only logged.
                Branch.getShortURL(buo, linkProperties, (url, error) =>
                {
                    if (error != null)
                    {
                        Debug.LogError("Branch.getShortURL failed: " + error);
                    }
                    if (url != null)
                    {
                        Debug.Log("Branch.getShortURL shared params: " + url);

                        shareableItem.SetURL(url);
                        ShareManager.Share(shareableItem);

                        new UserLogModel().LogEvent("shared");
                    }
                    if (error == null && url == null)
                    {
                        Debug.LogWarning("It didn't work out! Both are null somehow.");
                    }
                });
            }
            catch (Exception e)
            {
                // Catches exceptions raised while building the objects or starting the request.
                Debug.LogError("Share Failed: " + e.Message);
            }
        }

        private void BlockUser(int userId, bool isBlocked)
        {
            // Stored so that the next options panel offers the opposite label and state.
            this.isBlocked = isBlocked;
            onUserBlockAction.Invoke(userId, isBlocked);
        }

        private void ReportUser(int userId)
        {
        }

        /// <summary>
        /// Dropped while isInitialized is false, which covers toggle writes from code and the time
        /// before the first details reply; otherwise it sets the toggle and reports the new state.
        /// </summary>
        private void FollowUser(int id, bool isOn)
        {
            if (!isInitialized)
            {
                return;
            }

            // UpdateFollowToggle sets isOn while isInitialized is false, so the value-changed
            // event this raises returns at once instead of reporting the change a second time.
            UpdateFollowToggle(isOn);
            onUserFollowToggleAction?.Invoke(id, isOn);
        }

        private void PlayChannel()
        {

        }

        /// <summary>
        /// Each toggle change that gets past FollowUser's check is reported against the model's
        /// current target id.
        /// </summary>
        private void OnFollowToggleValueChanged(bool isOn)
        {
            FollowUser(SimpleSingleton<EditProfileModel>.Instance.TargetUserId, isOn);
        }

        /// <summary>
        /// Order matters: clearing isInitialized first suppresses the follow callback raised by
        /// setting isOn, and setting it true last lets later changes through.
        /// </summary>
        private void UpdateFollowToggle(bool isOn)
        {
            isInitialized = false;
            isFollowing = isOn;
            m_FollowToggle.isOn = isFollowing;
            isInitialized = true;
        }

        /// <summary>
        /// Converts the header's world y into canvas units by dividing by the canvas scale, then
        /// offsets it. With initialY -300 and scale 1, a header at y 700 gives 700 - 220 - 300 =
        /// 180, which is not above 300, so the tabs stay at -300; at y 900 it gives 380, so the
        /// tabs move to -380. Both branches give -300 at a value of 300, so the tabs do not jump
        /// when the branch switches.
        /// </summary>
        private void OnScrollRectPositionUpdate(Vector2 newPosition)
        {
            var panelTabsLocalPos = (Vector2)m_PanelTabsRectTransform.localPosition;
            var panelTabsPosY = m_PanelHeaderRectTransform.position.y / windowCanvasRectTransform.localScale.y - 220f + initialY;

            if (panelTabsPosY > -initialY)
            {
                panelTabsLocalPos.y = -panelTabsPosY;
            }
            else
            {
                panelTabsLocalPos.y = initialY;
            }

            m_PanelTabsRectTransform.localPosition = panelTabsLocalPos;
        }

        /// <summary>
        /// The main content height is the list height plus a fixed 930, so a height of 500 gives
        /// 1430; returns without change when m_MainContent is unassigned or destroyed.
        /// </summary>
        private void OnContentHeightChange(float contentHeight)
        {
            if (m_MainContent == null)
            {
                return;
            }

            m_MainContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 930f + contentHeight);
            m_MainContent.ForceUpdateRectTransforms();
        }
    }
}
