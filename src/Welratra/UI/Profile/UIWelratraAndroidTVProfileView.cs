/*
 * Drives the TV profile screen: a header showing the signed-in user's name, username and avatar, a
 * row of tab toggles, and one of four content lists below. The header is refilled from
 * LoginManager credential-change callbacks. EditProfileModel supplies the target user id and the
 * locally taken pictures. Switching tabs activates one list, routes only that list's height events
 * to OnContentHeightChange, and resizes the shared scroll content to fit. A scroll listener moves
 * the tab bar against the header's position, using the scale of the "Canvas-Window" canvas that
 * OnViewEnabled looks up.
 */
using Norvanor.UI;
using System;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Framework.UI;
using Framework.EventSystems;

namespace Welratra.UI.Profile
{
    public class UIWelratraAndroidTVProfileView :  UIView , IActionWithIDEventHandler
    {
        [Space]
        [SerializeField] Text m_Username;
        [SerializeField] TextMeshProUGUI m_UsersName;
        [SerializeField] RawImage m_ProfilePicture;

        [Space]
        [SerializeField] ToggleGroup m_TabToggleGroup;
        [SerializeField] Toggle[] m_TabToggles;

        [SerializeField] UIWelratraLikedVideosGridView m_LikedVideosView;
        [SerializeField] UIWelratraUserChannelVideosListView m_ChannelVideosView;
        [SerializeField] UIWelratraFollowedUsersGridView m_FollowedUsersView;
        [SerializeField] UIWelratraUserActivitiesView m_UserAcitivitiesView;

        [Space]
        [SerializeField] ContentSizeFitterHelper m_LikedVideosSizeFitterHelper;
        [SerializeField] ContentSizeFitterHelper m_ChannelVideosSizeFitterHelper;
        [SerializeField] ContentSizeFitterHelper m_FollowedUsersSizeFitterHelper;
        [SerializeField] ContentSizeFitterHelper m_UserActivitySizeFitterHelper;

        [Space]
        [SerializeField] ScrollRect m_MainScrollRect;
        [SerializeField] RectTransform m_MainViewport;
        [SerializeField] RectTransform m_MainContent;
        [SerializeField] RectTransform m_PanelHeaderRectTransform, m_PanelTabsRectTransform;
        /// <summary>
        /// Index of the tab last chosen through a toggle; -1 until the first toggle event, so the
        /// first ResetToFirstTab call always runs.
        /// </summary>
        int activeToggleIndex = -1;

        /// <summary>
        /// Looked up by name in OnViewEnabled; its scale turns the header's world y into canvas
        /// units for the scroll handler.
        /// </summary>
        RectTransform windowCanvasRectTransform;

        /// <summary>
        /// Whatever texture the RawImage held at Start, restored when the user has no avatar URL.
        /// </summary>
        Texture _profilePicturePlaceholder;
        /// <summary>
        /// Avatar URL last loaded, so the same URL is not downloaded again.
        /// </summary>
        string _oldAvatar;
        /// <summary>
        /// Set when a picture is taken locally, so the next credential update does not overwrite it
        /// with the stored avatar.
        /// </summary>
        bool _isUpdating = false;
        /// <summary>
        /// Starting local y of the tab bar; the scroll handler uses it as both its offset base and
        /// its resting position.
        /// </summary>
        float initialY;

        void Start()
        {
            base.Start();
            
            // Keeps the displayed name in step with edits made through EditProfileModel.
            EditProfileModel.Instance.onNameChanged += userName => m_UsersName.text = userName;
            EnableTab(0);
            // Must run before any avatar is loaded, or the placeholder would be lost.
            _profilePicturePlaceholder = m_ProfilePicture.texture;
            EditProfileModel.Instance.onPictureTaken += OnPictureTaken;
            initialY = m_PanelTabsRectTransform.localPosition.y;
            m_MainScrollRect.onValueChanged.AddListener(OnScrollRectPositionUpdate);
        }

        protected override void OnViewEnabled()
        {
            // A normalized position of 1 scrolls the list back to the top each time the view
            // opens.
            m_MainScrollRect.verticalNormalizedPosition = 1;
            // Stretches the viewport to fill its parent exactly, with zero anchor offsets on every
            // side.
            m_MainViewport.anchorMin = Vector2.zero;
            m_MainViewport.anchorMax = new Vector2(1, 1);
            m_MainViewport.offsetMin = Vector2.zero;
            m_MainViewport.offsetMax = Vector2.zero;

            // Stays null if no object with that name exists.
            windowCanvasRectTransform = GameObject.Find("Canvas-Window")?.GetComponent<RectTransform>();

            ResetToFirstTab();

            // The tab lists fetch data for TargetUserId, so this points them at the primary user
            // before they load.
            EditProfileModel.Instance.TargetUserId = UserManager.Instance.PrimaryUserID;

            // Paired with the removal in OnViewDisabled, so updates arrive only while the view is
            // shown.
            LoginManager.Instance.AddCredentialsChangedListner(OnCredentialsDidChange);
        }

        protected override void OnViewDisabled()
        {
            ResetToFirstTab();

            LoginManager.Instance.RemoveCredentialsChangedListner(OnCredentialsDidChange);
        }

        public async void OnToggleValueChanged(Toggle toggle)
        {
            // Toggles in a group also fire when switched off; only the one switched on is acted
            // on.
            if (!toggle.isOn) return;

            // Waits a frame so the ToggleGroup has settled before its active toggles are read.
            await Task.Yield();

            if (m_TabToggleGroup.ActiveToggles().ToArray().Any())
            {
                string activeToggle = m_TabToggleGroup.ActiveToggles().ToArray()[0].name;
                // The tab index is the last character of the toggle's name: a toggle named "Tab2"
                // gives 2. Only one digit is read, so indexes stay 0–9, and a failed parse sets
                // the index to 0.
                int.TryParse(activeToggle.Substring(activeToggle.Length - 1), out activeToggleIndex);
                EnableTab(activeToggleIndex);
            }
        }

        async void EnableTab(int tabIndex)
        {
            // Each case activates one list, asks it to load, and moves the height callback to its
            // size helper while clearing the other three. It then waits a frame so the layout can
            // update before the content is sized to the current height. Indexes other than 0–3
            // change nothing.
            switch (tabIndex)
            {
                case 0:
                    m_LikedVideosView.gameObject.SetActive(true);
                    m_ChannelVideosView.gameObject.SetActive(false);
                    m_FollowedUsersView.gameObject.SetActive(false);
                    m_UserAcitivitiesView.gameObject.SetActive(false);

                    m_LikedVideosView.OnViewAppear();
                    m_LikedVideosSizeFitterHelper.OnHeightChange += OnContentHeightChange;
                    m_ChannelVideosSizeFitterHelper.ClearInvocationList();
                    m_FollowedUsersSizeFitterHelper.ClearInvocationList();
                    m_UserActivitySizeFitterHelper.ClearInvocationList();

                    await Task.Yield();

                    OnContentHeightChange(m_LikedVideosSizeFitterHelper.Height);

                    break;

                case 1:
                    m_LikedVideosView.gameObject.SetActive(false);
                    m_ChannelVideosView.gameObject.SetActive(true);
                    m_FollowedUsersView.gameObject.SetActive(false);
                    m_UserAcitivitiesView.gameObject.SetActive(false);

                    m_ChannelVideosView.OnViewAppear();
                    m_LikedVideosSizeFitterHelper.ClearInvocationList();
                    m_ChannelVideosSizeFitterHelper.OnHeightChange += OnContentHeightChange;
                    m_FollowedUsersSizeFitterHelper.ClearInvocationList();
                    m_UserActivitySizeFitterHelper.ClearInvocationList();

                    await Task.Yield();

                    OnContentHeightChange(m_ChannelVideosSizeFitterHelper.Height);

                    break;

                case 2:
                    m_LikedVideosView.gameObject.SetActive(false);
                    m_ChannelVideosView.gameObject.SetActive(false);
                    m_FollowedUsersView.gameObject.SetActive(true);
                    m_UserAcitivitiesView.gameObject.SetActive(false);

                    m_FollowedUsersView.OnViewAppear();
                    m_LikedVideosSizeFitterHelper.ClearInvocationList();
                    m_ChannelVideosSizeFitterHelper.ClearInvocationList();
                    m_FollowedUsersSizeFitterHelper.OnHeightChange += OnContentHeightChange;
                    m_UserActivitySizeFitterHelper.ClearInvocationList();

                    await Task.Yield();

                    OnContentHeightChange(m_FollowedUsersSizeFitterHelper.Height);

                    break;

                case 3:
                    m_LikedVideosView.gameObject.SetActive(false);
                    m_ChannelVideosView.gameObject.SetActive(false);
                    m_FollowedUsersView.gameObject.SetActive(false);
                    m_UserAcitivitiesView.gameObject.SetActive(true);

                    m_UserAcitivitiesView.OnViewAppear();
                    m_LikedVideosSizeFitterHelper.ClearInvocationList();
                    m_ChannelVideosSizeFitterHelper.ClearInvocationList();
                    m_FollowedUsersSizeFitterHelper.ClearInvocationList();
                    m_UserActivitySizeFitterHelper.OnHeightChange += OnContentHeightChange;

                    await Task.Yield();

                    OnContentHeightChange(m_UserActivitySizeFitterHelper.Height);

                    break;
            }
        }

        void ResetToFirstTab()
        {
            // Skips the reset when the first tab was already picked through its toggle.
            if (activeToggleIndex == 0) return;

            for (int i = 0; i < m_TabToggles.Length; i++)
            {
                // Turns on only the first toggle and turns the others off.
                m_TabToggles[i].isOn = i == 0;
            }

            EnableTab(0);
        }

        /// <summary>
        /// Only the new credentials are used; the old ones are ignored.
        /// </summary>
        void OnCredentialsDidChange(UserCredentials _old, UserCredentials _new) => SetFieldValues(_new);

        void SetFieldValues(UserCredentials user)
        {
            if (user == null) return;

            // Also stores the user in EditProfileModel as the profile's target.
            EditProfileModel.Instance.TargetUser = user.GetUser();
            m_Username.text = !string.IsNullOrEmpty(user.username) ? user.username : "";
            m_UsersName.text = !string.IsNullOrEmpty(user.name) ? user.name : "";
            if (!string.IsNullOrEmpty(user.avatar))
            {
                // The same URL as last time: no reload. Because the avatar handling comes last,
                // this return skips nothing else.
                if (!string.IsNullOrEmpty(_oldAvatar) && _oldAvatar == user.avatar) return;

                // A picture was just taken here, so this update is skipped once. _oldAvatar is
                // left unchanged, so a later update that carries this URL will load it.
                if (_isUpdating)
                {
                    _isUpdating = false;
                    return;
                }

                _oldAvatar = user.avatar;

                UIURLImage image = m_ProfilePicture.GetComponent<UIURLImage>();
                image.OnImageReady = (Texture2D texture) =>
                {
                    // A failed load keeps the current texture rather than blanking it.
                    if (texture != null)
                    {
                        m_ProfilePicture.texture = texture;
                    }
                };
                image.LoadImage(user.avatar);
            }

            else m_ProfilePicture.texture = _profilePicturePlaceholder;
        }

        void OnPictureTaken(Texture2D texture)
        {
            // Shows the new picture straight away and sets the flag that SetFieldValues checks.
            if (texture == null) return;

            _isUpdating = true;

            m_ProfilePicture.texture = texture;
        }


        public void OnActionWithID(string id, WDBaseEventData data)
        {
            // On a "UIRefresh" action, focus goes back to FirstSelected so navigation by
            // controller or remote keeps a selected element.
            if (id == "UIRefresh")
            {
                EventSystem.current.SetSelectedGameObject(FirstSelected.gameObject);
            }
        }

        void OnScrollRectPositionUpdate(Vector2 newPosition)
        {
            Vector2 newVector = m_PanelTabsRectTransform.localPosition;
            // Converts the header's world y into canvas units, then subtracts a fixed 100 and adds
            // initialY. Example: initialY −300, canvas scale 2 and header y 1600 give 800 − 100 −
            // 300 = 400. That is more than 300, so the tab bar moves to −400. With header y 1000
            // the offset is 100, and the bar stays at −300.
            float offset = (m_PanelHeaderRectTransform.position.y / windowCanvasRectTransform.localScale.y) - 100 + initialY;

            if (offset > -initialY)
            {
                newVector.y = -offset;
            }
            else
            {
                newVector.y = initialY;
            }

            m_PanelTabsRectTransform.localPosition = newVector;
        }

        void OnContentHeightChange(float contentHeight)
        {
            if (m_MainContent == null) return;

            // Content height is the active list's height plus a fixed 980. A list of 1500 makes
            // the content 2480.
            m_MainContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 980 + contentHeight);
            // Applies the size at once, so the ScrollRect has the new bounds in the same frame.
            m_MainContent.ForceUpdateRectTransforms();
        }
    }
}
