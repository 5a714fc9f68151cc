/*
 * Builds a scrollable list of video buttons from an array of clips. LoadVideos clears the old
 * buttons. It shows the empty panel when there are no clips; otherwise it instantiates one prefab
 * per distinct clip id, fills in its texts, starts its thumbnail download, and then fires a
 * "UIRefresh" action event. The videos list pairs each clip with its button. A click copies the
 * listed clips into UserManager's ChannelVideos and passes the edit-profile target user and the
 * clip id to the registered callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Framework.EventSystems;
using Framework.UI;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraVideoListView : UIView
    {

        [Space]
        [SerializeField]
        private int videoWidth;
        [SerializeField]
        private int videoHeight;

        [Space]
        [SerializeField]
        private UIWelratraVideoButtonView m_VideoPrefab = null;
        [SerializeField]
        private Transform m_VideoParent = null;

        [SerializeField]
        private CanvasGroup m_NoVideoPanel = null;
        [SerializeField]
        private CanvasGroup m_LoadingPanel = null;

        /// <summary>
        /// Pairs a clip with its instantiated button, so Clear can destroy the button and clicks
        /// can rebuild the clip list.
        /// </summary>
        public class Video
        {
            public Clip clip;
            public UIWelratraVideoButtonView videoButtonView;
        }

        private List<Video> videos = new List<Video>();

        private Action<User, string> onChannelVideoClickedAction;

        public void RegisterForCallbacks(Action<User, string> channelVideoClickedAction)
        {
            // Registrations accumulate, and each one is invoked on every click.
            onChannelVideoClickedAction += channelVideoClickedAction;
        }

        /// <summary>
        /// Switches panels by alpha only, leaving both panels active.
        /// </summary>
        protected void DisplayLoadingPanel()
        {
            m_NoVideoPanel.alpha = 0;
            m_LoadingPanel.alpha = 1;
        }

        public void LoadVideos(Clip[] clips)
        {
            // clips must not be null, since Length is read first.
            Debug.Log("#Like: clips count : " + clips.Length);
            // Clearing before the length check means an empty array still removes the previous
            // buttons.
            Clear();

            if (clips.Length == 0)
            {
                m_NoVideoPanel.alpha = 1;
                m_LoadingPanel.alpha = 0;
                return;
            }

            m_NoVideoPanel.alpha = 0;
            m_LoadingPanel.alpha = 0;

            SetGridCellSize();

            foreach (var clip in clips)
            {
                // Null entries are skipped, so they never reach the id comparison.
                if (clip == null)
                    continue;

                // Avoid duplicate entries
                if (videos.Find(x => x.clip.id == clip.id) != null)
                    continue;

                AddVideo(clip);
            }

            // Raised after every non-empty load, even when every clip was skipped as null or
            // duplicate.
            var eventData = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(eventData, (x, y) =>
            {
                x.OnActionWithID("UIRefresh", eventData);
            });
        }

        private void SetGridCellSize()
        {
        }

        public void AddVideo(Clip clip)
        {
            UIWelratraVideoButtonView video = Instantiate(m_VideoPrefab, m_VideoParent);

            video.titleText.text = clip.title;
            // publisher is read through Value, so it is a nullable struct and an empty name is
            // shown when it is absent.
            video.publisherText.text = clip.publisher != null ? clip.publisher.Value.name : "";
            // duration is treated as milliseconds; see DurationToString.
            video.durationText.text = clip.duration != null ? DurationToString((long)clip.duration) : "";
            UIURLImage videoURLImage = video.GetComponent<UIURLImage>();

            video.gameObject.SetActive(true);
            var rawImage = video.GetComponentInChildren<RawImage>(true);
            // A clear color hides the thumbnail area until the image arrives.
            rawImage.color = Color.clear;

            if (videoURLImage != null)
            {
                videoURLImage.OnImageReady = (Texture2D texture) =>
                {
                    // Unity's == also reports destroyed objects as null, which covers a button
                    // removed by Clear before its download finished.
                    if (rawImage == null) return;
                    rawImage.texture = texture;
                    rawImage.color = Color.white;

                    // adjust aspect ratio of image
                    rawImage.GetComponent<RectTransform>()
                        .FixAspectRatio(texture.width, texture.height, videoWidth, videoHeight);
                };
                videoURLImage.LoadImage(clip.thumbnailURL);
            }

            // The lambda captures this clip, so each button reports its own id.
            video.videoButton.onClick.AddListener(() => { OnVideoClickedAction(clip.id); });

            videos.Add(new Video() {clip = clip, videoButtonView = video});
        }

        private void OnVideoClickedAction(string id)
        {
            // Takes a snapshot of every clip currently listed, in the order they were added.
            Singleton<UserManager>.Instance.ChannelVideos =
                videos.Select(video => video.clip).ToArray();
            onChannelVideoClickedAction?.Invoke(SimpleSingleton<EditProfileModel>.Instance.TargetUser, id);
        }

        protected void Clear()
        {
            foreach (var videoItem in videos)
            {
                Destroy(videoItem.videoButtonView.gameObject);
            }

            // This also destroys any other children of the parent, not only the tracked buttons.
            foreach (Transform child in m_VideoParent)
            {
                Destroy(child.gameObject);
            }

            videos.Clear();
        }
        
        
        
        /// <summary>
        /// Formats milliseconds, for example 125000 as "02:05" and 3725000 as "1:02:05". The "h"
        /// specifier holds only the hours within a day, so 25 hours shows as "1:00:00".
        /// </summary>
        private string DurationToString(long duration)
        {
            var time = TimeSpan.FromMilliseconds(duration);
            return time.ToString(time.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss");
        }
    }
}
