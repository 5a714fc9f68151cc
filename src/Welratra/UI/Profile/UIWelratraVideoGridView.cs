/*
 * Builds a grid of video buttons from an array of clips and switches the empty and loading
 * overlays through canvas-group alpha. LoadVideos clears the grid, sizes the cells from the parent
 * width, instantiates one button per clip and fires a refresh event for listeners. Each button's
 * click and options actions find their clip in the videos list by id; removal reports the clip to
 * the registered callback before destroying its button, and sharing hands it to ShareManager and
 * logs the event. Derived views supply clips and callbacks through the protected members.
 */
using System;
using System.Collections.Generic;
using Framework.EventSystems;
using Framework.UI;
using Welratra.Component.Share;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Norvanor.UI;


namespace Welratra.UI.Profile
{
    public class UIWelratraVideoGridView : UIView
    {
        [Space]
        [SerializeField] private string option1ButtonName = "Remove";
        [SerializeField] private string option2ButtonName = "Share";
        [Space]
        [SerializeField] private UIWelratraVideoButtonView m_VideoPrefab;
        [SerializeField] private Transform m_VideoParent;
        [SerializeField] private CanvasGroup m_NoVideoPanel;
        [SerializeField] private CanvasGroup m_LoadingPanel;
        [SerializeField] private UIWelratraProfileOptionsView m_VideoOptionsPanel;

        /// <summary>
        /// Set only through RegisterForCallbacks; both are invoked with ?., so a grid with no
        /// registered handlers still works.
        /// </summary>
        private Action<string> onVideoClickedAction;
        private Action<Clip> onVideoRemovedAction;
        /// <summary>
        /// Pairs each clip with the button built for it; every lookup by clip id goes through this
        /// list.
        /// </summary>
        private List<Video> videos = new List<Video>();

        protected void RegisterForCallbacks(Action<string> videoClickedAction, Action<Clip> videoRemovedAction)
        {
            onVideoClickedAction += videoClickedAction;
            onVideoRemovedAction += videoRemovedAction;
        }

        protected void DisplayLoadingPanel()
        {
            m_NoVideoPanel.alpha = 0f;
            m_LoadingPanel.alpha = 1f;
        }

        /// <summary>
        /// Expects a non-null array. Clear runs first, so the duplicate check below compares clips
        /// only within this array: a repeated id keeps its first occurrence, and null entries are
        /// skipped.
        /// </summary>
        protected void LoadVideos(Clip[] clips)
        {
            Debug.Log($"#Like: clips count : {clips.Length}");
            Clear();

            // An empty array shows the no-video panel and hides the loading one, with no grid
            // sizing or refresh event.
            if (clips.Length == 0)
            {
                m_NoVideoPanel.alpha = 1f;
                m_LoadingPanel.alpha = 0;
                return;
            }

            m_NoVideoPanel.alpha = 0f;
            m_LoadingPanel.alpha = 0f;

            SetGridCellSize();

            // Create video buttons
            foreach (var clip in clips)
                if (clip != null)
                    if (videos.Find(x => x.clip.id == clip.id) == null)
                        AddVideo(clip);

            // Force layout update
            var eventData = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => x.OnActionWithID("UIRefresh", eventData));
        }

        /// <summary>
        /// Splits the parent width into constraintCount columns, with spacing at both edges and
        /// between cells, then takes the height from a fixed ratio. With width 1000, spacing 10 and
        /// 3 columns: (1000 - 4 * 10) / 3 = 320 wide and 320 / 1.4333333 ≈ 223.3 high. Expects a
        /// GridLayoutGroup on the parent and a positive constraintCount.
        /// </summary>
        private void SetGridCellSize()
        {
            // Updating the rect before measuring makes the width reflect the current layout.
            m_VideoParent.GetComponent<RectTransform>().ForceUpdateRectTransforms();
            float parentWidth = RectTransformUtility.PixelAdjustRect(m_VideoParent.GetComponent<RectTransform>(), null).width;
            GridLayoutGroup layout = m_VideoParent.GetComponent<GridLayoutGroup>();
            float spacing = layout.spacing.x;
            float aspectRatio = 1.4333333f;
            float cellWidth = (parentWidth - (layout.constraintCount + 1) * spacing) / layout.constraintCount;
            float cellHeight = cellWidth / aspectRatio;
            Debug.Log($"Width: {parentWidth}\nCell Width: {cellWidth}");
            layout.cellSize = new Vector2(cellWidth, cellHeight);
        }

        public void AddVideo(Clip clip)
        {
            UIWelratraVideoButtonView videoButtonView = Instantiate(m_VideoPrefab, m_VideoParent);
            var image = videoButtonView.GetComponent<UIURLImage>();
            videoButtonView.gameObject.SetActive(true);
            var rawImage = videoButtonView.GetComponentInChildren<RawImage>(true);
            // The thumbnail stays invisible until it loads, then turns white and is fitted to the
            // cell size; the null check returns when the raw image was destroyed before the
            // texture arrived.
            rawImage.color = Color.clear;
            if (image != null)
            {
                image.OnImageReady = texture =>
                {
                    if (rawImage == null)
                    {
                        return;
                    }
                    rawImage.texture = texture;
                    rawImage.color = Color.white;
                    GridLayoutGroup layout = m_VideoParent.GetComponent<GridLayoutGroup>();
                    Norvanor.UI.UIUtils.FixAspectRatio(rawImage.GetComponent<RectTransform>(), texture.width, texture.height, (int)layout.cellSize.x, (int)layout.cellSize.y);
                };
                image.LoadImage(clip.thumbnailURL);
            }

            // The listeners capture only the clip id; the actions look up the entry in videos when
            // they run.
            videoButtonView.videoButton.onClick.AddListener(() => OnVideoClickedAction(clip.id));
            videoButtonView.optionButton.onClick.AddListener(() => OnVideoOptionsAction(clip.id));

            videos.Add(new Video()
            {
                clip = clip,
                videoButtonView = videoButtonView
            });
        }

        private void OnVideoClickedAction(string id)
        {
            onVideoClickedAction?.Invoke(id);
        }

        private void OnVideoOptionsAction(string id)
        {
            m_VideoOptionsPanel.Show(option1ButtonName,
                                     option2ButtonName,
                                     () => RemoveVideo(id),
                                     () => ShareVideo(id));
        }

        /// <summary>
        /// Expects an id still in videos, since Find returns null otherwise and .clip throws. The
        /// callback gets the clip before DeleteVideos destroys its button.
        /// </summary>
        private void RemoveVideo(string id)
        {
            onVideoRemovedAction?.Invoke(videos.Find(x => x.clip.id == id).clip);
            DeleteVideos(id);
        }

        private void ShareVideo(string id)
        {
            // Same lookup precondition as RemoveVideo; a null duration is logged as 0.
            Clip clip = videos.Find(x => x.clip.id == id).clip;
            ShareableItem shareableItem = ShareableItem.GetShareableClipItem(clip);
            ShareManager.Share(shareableItem);

            // LOG KEY EVENT
            new ClipLogModel { Clip = clip, PlayTime = 0L, Duration = clip.duration ?? 0L }.LogEvent("shared");
        }

        private void DeleteVideos(string id)
        {
            // An id that is not found is ignored here.
            var toDelete = videos.Find(x => x.clip.id == id);
            if (toDelete != null)
            {
                Destroy(toDelete.videoButtonView.gameObject);
                videos.Remove(toDelete);
            }
        }

        /// <summary>
        /// Destroys the tracked buttons, then every child under the parent, which also removes
        /// children never added to videos; Unity defers Destroy to the end of the frame, so the
        /// loops are not disturbed by the removals.
        /// </summary>
        public void Clear()
        {
            foreach (var item in videos)
            {
                Destroy(item.videoButtonView.gameObject);
            }

            foreach (Transform child in m_VideoParent)
                Destroy(child.gameObject);

            videos.Clear();
        }

        /// <summary>
        /// Links a clip to its spawned button so that both can be found by clip id.
        /// </summary>
        public class Video
        {
            public Clip clip;
            public UIWelratraVideoButtonView videoButtonView;
        }
    }
}
