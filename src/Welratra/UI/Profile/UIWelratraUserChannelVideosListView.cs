/*
 * Video list for the target user's channel.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using SRF;
using SRF.UI;
using DG.Tweening;
using TMPro;
using Framework.UI;
using Welratra.Extensions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserChannelVideosListView : UIWelratraVideoListView
    {
        public void Start()
        {
            RegisterForCallbacks(SimpleSingleton<EditProfileModel>.Instance.OnChannelVideoClicked);
        }

        /// <summary>
        /// Each appearance clears the list and shows the loading panel. It then fetches the first
        /// page (offset 0) of channel videos for the model's TargetUserId and hands the clips to
        /// LoadVideos.
        /// </summary>
        private void Setup()
        {
            Clear();
            DisplayLoadingPanel();
            UserManager.Instance.FetchChannelVideos(0, SimpleSingleton<EditProfileModel>.Instance.TargetUserId, clips =>
            {
                LoadVideos(clips);
            });
        }

        public void OnViewAppear()
        {
            Setup();
        }
    }
}
