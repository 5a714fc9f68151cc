/*
 * Drives the profile screen: it fills the name, username, description and avatar from login
 * credentials and the edit-profile model, and switches between four tabbed content views. When a
 * tab toggle turns on, the code waits one step, takes the tab index from the active toggle's name,
 * and EnableTab shows the matching view. EnableTab hooks only that view's size helper to
 * OnContentHeightChange so the scroll content grows with the tab. Scrolling moves the tab bar from
 * the header's position, never above its starting height. Enabling and disabling the view add and
 * remove the credentials listener and both reset the screen to the first tab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.Threading.Tasks;
using Framework.UI;
using Norvanor.UI;
using UnityEngine.Events;

namespace Welratra.UI.Profile
{
    public class UIWelratraProfileView : UIView
    {                 

        [Space]
        [SerializeField] private Text m_Username;
        [SerializeField] private TextMeshProUGUI m_UsersName;
        [SerializeField] private TextMeshProUGUI m_Description;
        [SerializeField] private RawImage m_ProfilePicture;
        [SerializeField] private Texture m_ProfilePicturePlaceholder;

        [Space]
        [SerializeField] private ToggleGroup m_TabToggleGroup;
        [SerializeField] private Toggle[] m_TabToggles;
        [SerializeField] private UIWelratraLikedVideosGridView m_LikedVideosView;
        [SerializeField] private UIWelratraUserChannelVideosListView m_ChannelVideosView;
        [SerializeField] private UIWelratraFollowedUsersGridView m_FollowedUsersView;
        [SerializeField] private UIWelratraUserActivitiesView m_UserAcitivitiesView;

        [Space]
        [SerializeField] private ContentSizeFitterHelper m_LikedVideosSizeFitterHelper;
        [SerializeField] private ContentSizeFitterHelper m_ChannelVideosSizeFitterHelper;
        [SerializeField] private ContentSizeFitterHelper m_FollowedUsersSizeFitterHelper;
        [SerializeField] private ContentSizeFitterHelper m_UserActivitySizeFitterHelper;

        [Space]
        [SerializeField] private ScrollRect m_MainScrollRect;
        [SerializeField] private RectTransform m_MainViewport;
        [SerializeField] private RectTransform m_MainContent;
        [SerializeField] private RectTransform m_PanelHeaderRectTransform;
        [SerializeField] private RectTransform m_PanelTabsRectTransform;

        /// <summary>
        /// Found by name in OnViewEnabled. Its vertical scale converts the header's world position
        /// into canvas units in OnScrollRectPositionUpdate, which is hooked up in Start.
        /// </summary>
        private RectTransform windowCanvasRectTransform;
        /// <summary>
        /// Avatar URL that was last loaded, used to skip reloading the same image.
        /// </summary>
        private string _oldAvatar;
        /// <summary>
        /// Set by OnPictureTaken, so the next credentials update that carries an avatar skips one
        /// load and keeps the taken picture.
        /// </summary>
        private bool _isUpdating;

        /// <summary>
        /// Tab index parsed from the active toggle's name. It stays -1 until a toggle sets it, so
        /// ResetToFirstTab does not skip until the value is 0.
        /// </summary>
        private int activeToggleIndex = -1;
        /// <summary>
        /// Local Y of the tab bar captured in Start, which is the highest position
        /// OnScrollRectPositionUpdate gives the bar.
        /// </summary>
        private float initialY;

        private void Start()
        {
            base.Start();
            // Keeps the displayed name and description in step with edits made through the model.
            SimpleSingleton<EditProfileModel>.Instance.onNameChanged += (string userName) => m_UsersName.text = userName;
            EnableTab(0);
            SimpleSingleton<EditProfileModel>.Instance.onDescriptionChanged += (string description) => m_Description.text = description;
            SimpleSingleton<EditProfileModel>.Instance.onPictureTaken += OnPictureTaken;

            // Points the edit model at the logged-in user; OnViewEnabled repeats this each time
            // the view opens.
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = Singleton<UserManager>.Instance.PrimaryUserID;
            initialY = m_PanelTabsRectTransform.localPosition.y;
            m_MainScrollRect.onValueChanged.AddListener(OnScrollRectPositionUpdate);
        }

        protected override void OnViewEnabled()
        {
            // Each time the view opens, scrolls to the top and stretches the viewport over its
            // whole parent with zero offsets.
            m_MainScrollRect.verticalNormalizedPosition = 1;
            m_MainViewport.anchorMin = Vector2.zero;
            m_MainViewport.anchorMax = new Vector2(1, 1);
            m_MainViewport.offsetMin = Vector2.zero;
            m_MainViewport.offsetMax = Vector2.zero;

            // This is null if no object named Canvas-Window exists; the scroll handler divides by
            // its scale.
            windowCanvasRectTransform = GameObject.Find("Canvas-Window")?.GetComponent<RectTransform>();
            ResetToFirstTab();
            SimpleSingleton<EditProfileModel>.Instance.TargetUserId = Singleton<UserManager>.Instance.PrimaryUserID;
            LoginManager.Instance.AddCredentialsChangedListner(OnCredentialsDidChange);
        }

        protected override void OnViewDisabled()
        {
            ResetToFirstTab();
            LoginManager.Instance.RemoveCredentialsChangedListner(OnCredentialsDidChange);
        }

        public async void OnToggleValueChanged(Toggle toggle)
        {
            if (toggle.isOn == false)
            {
                return;
            }
            else
            {
                // awaiting anywhere in between is necessary because active toggles are calculated by unity AFTER all the toggles that are onChanged are executed
                await Task.Yield();

                if (m_TabToggleGroup.ActiveToggles().ToArray().Any())
                {
                    string toggleName = m_TabToggleGroup.ActiveToggles().ToArray()[0].name;
                    // The tab index is the last character of the toggle's name, so "Tab2" gives 2.
                    // A non-digit makes TryParse leave 0, and a digit above 3 reaches EnableTab's
                    // default case and throws.
                    int.TryParse(toggleName.Substring(toggleName.Length - 1), out activeToggleIndex);
                    EnableTab(activeToggleIndex);
                }

            }
        }

        /// <summary>
        /// Activates only the view for tabIndex, calls its OnViewAppear, subscribes
        /// OnContentHeightChange to that view's size helper and clears the subscribers of the other
        /// three helpers. After one Task.Yield it applies the helper's current Height, so the
        /// content matches even if no height change is raised.
        /// </summary>
        private async void EnableTab(int tabIndex)
        {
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
                    // The height is read after yielding rather than in the same call that
                    // activated the view.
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
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(tabIndex));
            }
        }

        /// <summary>
        /// Turns on only the first tab toggle and shows tab 0, unless activeToggleIndex already
        /// reads 0. The method does not change activeToggleIndex itself.
        /// </summary>
        private void ResetToFirstTab()
        {
            if (activeToggleIndex == 0)
            {
                return;
            }

            for (int i = 0; i < m_TabToggles.Length; i++)
            {
                m_TabToggles[i].isOn = i == 0;
            }
            EnableTab(0);
        }

        private void OnCredentialsDidChange(UserCredentials _old, UserCredentials _new)
        {
            SetFieldValues(_new);
        }

        /// <summary>
        /// Null credentials leave every field unchanged, and empty text values become empty
        /// strings. For the avatar, an empty value shows the placeholder, and a value equal to the
        /// last loaded one keeps the current picture. A pending taken picture uses up one update
        /// without a load. Otherwise the URL is remembered and loaded, and a null texture from the
        /// loader leaves the image as it is.
        /// </summary>
        private void SetFieldValues(UserCredentials user)
        {
            if(user == null)
            {
                return;
            }
            SimpleSingleton<EditProfileModel>.Instance.TargetUser = user.GetUser();
            m_Username.text = !string.IsNullOrEmpty(user.username) ? user.username : "";
            m_UsersName.text = !string.IsNullOrEmpty(user.name) ? user.name : "";
            m_Description.text = !string.IsNullOrEmpty(user.description) ? user.description : "";

            if (!string.IsNullOrEmpty(user.avatar))
            {
                if (!string.IsNullOrEmpty(_oldAvatar) && _oldAvatar == user.avatar)
                {
                    // Skip update if value is the same
                    return;
                }

                // The flag is cleared here, so only one update is skipped, and _oldAvatar keeps
                // its previous value.
                if (_isUpdating)
                {
                    _isUpdating = false;
                    return;
                }

                _oldAvatar = user.avatar;
                var userImage = m_ProfilePicture.GetComponent<UIURLImage>();
                userImage.OnImageReady = (Texture2D texture) =>
                {
                    if (texture != null)
                        m_ProfilePicture.texture = texture;
                };

                userImage.LoadImage(user.avatar, null, false);
            }
            else
            {
                m_ProfilePicture.texture = m_ProfilePicturePlaceholder;
            }
        }

        /// <summary>
        /// Shows a freshly taken picture at once and flags the next avatar update to be skipped; a
        /// null texture is ignored.
        /// </summary>
        private void OnPictureTaken(Texture2D texture)
        {
            if (texture == null)
            {
                return;
            }

            _isUpdating = true;
            m_ProfilePicture.texture = texture;
        }

        /// <summary>
        /// Takes the header's world Y, divides it by the window canvas's Y scale, subtracts 180 and
        /// adds initialY. If the result exceeds -initialY, the bar goes to its negative; otherwise
        /// the bar stays at initialY. For example, with initialY = -200, 700 gives 320, which is
        /// over 200, so Y = -320; 500 gives 120, so Y stays at -200.
        /// </summary>
        private void OnScrollRectPositionUpdate(Vector2 newPosition)
        {
            Vector2 posToSet = m_PanelTabsRectTransform.localPosition;
            float changeInY = (m_PanelHeaderRectTransform.position.y / windowCanvasRectTransform.localScale.y) - 180 + initialY;
            if (changeInY > -initialY)
            {
                posToSet.y = -changeInY;
            }
            else
            {
                posToSet.y = initialY;
            }
            m_PanelTabsRectTransform.localPosition = posToSet;
        }

        /// <summary>
        /// Sets the scroll content height to the tab's content height plus a fixed 980, so 1500
        /// gives 2480, and forces the rect to update at once. Nothing happens while m_MainContent
        /// is null or destroyed.
        /// </summary>
        private void OnContentHeightChange(float contentHeight)
        {
            if (m_MainContent == null)
            {
                return;
            }

            m_MainContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 980 + contentHeight);
            m_MainContent.ForceUpdateRectTransforms();
        }
    }
}
