/*
 * Runs the sign-up intro: a horizontal scroll-snap of pages, a logo loaded from the app config,
 * and a row of mood icons built from the current session's core moods. On the first view it logs
 * the welcome and mood events and records a PlayerPrefs flag; on later views it removes the first
 * two pages so only the last remains. Mood icons are built at once if the session already has
 * tunables, otherwise after a session change brings core moods. Each page change logs one
 * analytics event.
 */
using UnityEngine;
using Framework.UI;
using Norvanor.UI;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Networking;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Video;
using UnityEngine.UI.Extensions;

namespace Welratra.UI.SignUp
{
    public class UIWelratraSignupView : UIView
    {
        [SerializeField] private UIURLImage m_Logo;
        [SerializeField] private UnityEngine.UI.Image m_Background;
        [SerializeField] private HorizontalScrollSnap m_HorizontalScrollSnap;

        [SerializeField] private GameObject m_MoodIconPrefab;
        [SerializeField] private Transform m_MoodIconContainer;

        [SerializeField] private GameObject m_BetterAsYouWatch;
        [SerializeField] private GameObject m_Mood;

        /// <summary>
        /// _retryCount is shared by every video prepared here, so _maxRetryCount caps the total
        /// retries across all videos, not the retries for each one.
        /// </summary>
        private int     _CurrentPage;
        private int     _retryCount;
        private int     _maxRetryCount = 10;


        void Start()
        {
            m_Logo.OnImageReady += OnImageReady;
            m_Logo.LoadImage(NetworkConnection.Instance.appConfig.logo);
            if (NetworkConnection.Instance.appConfig.id != "rheoapp")
            {
                m_Background.sprite = null;
                m_Background.color = Color.black;
            }
            

            PrepareIntroView();
            // The listener is added after PrepareIntroView, so page events start only once the
            // icons are set up or awaited.
            m_HorizontalScrollSnap.OnSelectionPageChangedEvent.AddListener(OnPageChangedEvent);
        }

        protected override void OnViewEnabled()
        {
            base.OnViewEnabled();

            // Pages are removed only while all three remain, so enabling the view again does not
            // strip any more.
            if (PlayerPrefs.HasKey("SIGN_UP_SCREEN_SEEN"))
            {
                if(m_HorizontalScrollSnap.ChildObjects.Length == 3)
                {
                    // Index 0 is removed twice because the second page moves to 0 after the first
                    // removal; both removed pages are destroyed.
                    m_HorizontalScrollSnap.RemoveChild(0, out GameObject screen_0);
                    Destroy(screen_0);

                    m_HorizontalScrollSnap.RemoveChild(0, out GameObject screen_1);
                    Destroy(screen_1);
                }
            }
            else
            {
                // Both events are logged together on the first view, since it opens on the mood
                // page and no page change fires for it.
                LogEvent("nux_welcome_view");
                LogEvent("nux_moodStep_view");

                PlayerPrefs.SetInt("SIGN_UP_SCREEN_SEEN", 1);
            }
        }

        private void OnPageChangedEvent(int page)
        {
            _CurrentPage = page;
            // Page numbers follow the current children, so once the two intro pages are removed
            // the single remaining page is index 0.
            switch (_CurrentPage)
            {
                case 0:
                    LogEvent("nux_moodStep_view");
                    break;
                case 1:
                    LogEvent("nux_boostStep_view");
                    break;
                case 2:
                    LogEvent("nux_registrationStep_view");
                    break;
            }
        }

        void LogEvent(string eventString)
        {
            Singleton<Welratra.Analytics.WelratraLoggers>.Instance.GeneralLogger.Log(eventString);
        }

        void OnImageReady(Texture2D texture)
        {
            // A null texture leaves the logo hidden; otherwise height follows the texture's aspect
            // at the layout width, as in the login form.
            if (texture != null)
            {
                var rawImage = m_Logo.GetComponent<RawImage>();
                rawImage.enabled = true;
                rawImage.texture = texture;
                var width = m_Logo.GetComponent<RectTransform>().sizeDelta.x;
                var textureWidth = (float)texture.width;
                var height = (texture.height / textureWidth) * width;
                var size = new Vector2(width, height);
                m_Logo.GetComponent<RectTransform>().sizeDelta = size;
            }

        }

        void ToggleIntroView(bool isEnable)
        {
            // Enabling restores swiping, pagination and the first page as the start; disabling
            // locks the view on page 2, the last of the three.
            m_HorizontalScrollSnap.GetComponent<ScrollRect>().enabled = isEnable;
            m_HorizontalScrollSnap.StartingScreen = isEnable ? 0 : 2;
			m_HorizontalScrollSnap.Pagination.SetActive(isEnable);
        }

        private void PrepareIntroView()
        {
            PrepareVideos();

            // The ?. yields null when there is no current session, which is treated the same as an
            // empty tunable list.
            var tunnables = SessionManager.Instance.CurrentSession?.Stream.AllTunables;
            if (tunnables == null || tunnables.Length == 0)
            {
                // This waits for a session: CurrentSessionChanged hooks each new session, and
                // OnSessionChange builds the icons once core moods appear.
                SessionManager.Instance.AddListenerCurrentSessionChanged(CurrentSessionChanged);
            }
            else
            {
                // AllTunables is the presence check, but the icons are built from CoreMoods.
                FetchMoodsIcon(SessionManager.Instance.CurrentSession.Stream.CoreMoods);
            }
        }

        void CurrentSessionChanged(Session session)
        {
            // A null session is skipped; the listener stays registered for the next change.
            session?.AddListenerSessionDidChange(OnSessionChange);
        }

        void OnSessionChange(Session session)
        {
            var tunnables = session.Stream.CoreMoods;
            if (tunnables != null && tunnables.Length > 0)
            {
                // Both listeners are removed before building, so each later session change does
                // not add another set of icons.
                SessionManager.Instance.CurrentSession
                    ?.RemoveListenerSessionDidChange(OnSessionChange);
                
                SessionManager.Instance.RemoveListenerCurrentSessionChanged(CurrentSessionChanged);
                FetchMoodsIcon(tunnables);
            }
        }
        
        void FetchMoodsIcon(Tunable?[] tunnables)
        {
            foreach (var tuneMaybe in tunnables)
            {
                // Value throws for a null entry, so every entry in the array must hold a Tunable.
                var tune = tuneMaybe.Value;
                var icon = Instantiate(m_MoodIconPrefab, m_MoodIconContainer);
                var rawImage = icon.GetComponentInChildren<RawImage>();
                var imageLoader = rawImage.GetComponent<UIURLImage>();
                // The lambda captures this iteration's icon, rawImage and tune, so each loader
                // fills only its own icon; the title is set only when the image arrives.
                imageLoader.OnImageReady += (Texture2D texture) =>
                {

                    rawImage.enabled = true;
                    rawImage.texture = texture;
                    icon.GetComponentInChildren<Text>().text = tune.title;
                    FixIconAspectRatio(rawImage);
                };
                // The second argument is built from the branch id; for example, branchId 42 gives
                // branch/42.
                imageLoader.LoadImage(tune.icon, $"branch/{tune.branchId}");
            }
        }
        
        void FixIconAspectRatio(RawImage rawImage)
        {
            if (rawImage.texture == null)
            {
                return;
            }
            // This shrinks one side to match the texture's aspect. A 200x100 texture in a 100x100
            // rect has ratio 2 and becomes 100x50; a 100x200 texture has ratio 0.5 and becomes
            // 50x100.
            var ratio = (float)rawImage.texture.width / rawImage.texture.height;
            var size = rawImage.GetComponent<RectTransform>().sizeDelta;
            if (ratio > 1)
            {
                size = new Vector2(size.x, size.y / ratio);
            }
            else
            {
                size = new Vector2(size.x * ratio, size.y);
            }
            Debug.Log("Called: " + size.ToString("F4"));
            rawImage.GetComponent<RectTransform>().sizeDelta = size;
        }
        void PrepareVideos()
        {
        }

        void PrepareVideo(GameObject videoPlayerObject)
        {
            var player = videoPlayerObject.GetComponent<VideoPlayer>();
            // Both handlers are hooked before Prepare so that neither callback is missed.
            player.errorReceived += OnErrorReceived;
            player.prepareCompleted += OnVideoPrepared;
            player.Prepare();
        }

        void OnVideoPrepared(VideoPlayer player)
        {
            // Once prepared, the player's texture is shown on the RawImage on the same object and
            // playback starts.
            player.enabled = true;
            player.GetComponent<RawImage>().texture = player.texture;
            player.Play();
        }

        private void OnErrorReceived(VideoPlayer player, string message)
        {
            // The handlers are removed before retrying because PrepareVideo adds them again;
            // otherwise each retry would register them once more.
            player.errorReceived -= OnErrorReceived;
            player.prepareCompleted -= OnVideoPrepared;
            // After _maxRetryCount failed retries in total, the player is left unprepared and no
            // further attempt is made.
            if (_retryCount < _maxRetryCount)
            {
                _retryCount += 1;
                PrepareVideo(player.gameObject);
            }
        }
    }
}
