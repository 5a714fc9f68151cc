/*
 * Grid of liked videos, fetched from UserManager and loaded when the view appears. Clicks and
 * removals are sent to EditProfileModel.
 */
using System.Threading.Tasks;
using UnityEngine;
using System;

namespace Welratra.UI.Profile
{
    public class UIWelratraLikedVideosGridView : UIWelratraVideoGridView
    {
        void Start()
        {
            base.Start();

            RegisterForCallbacks(EditProfileModel.Instance.OnLikedVideoClicked, EditProfileModel.Instance.OnLikedVideoRemoved);
        }

        void Setup()
        {
            // Shows the loading panel, and fills the grid when the fetch returns; the grid is not
            // cleared first.
            DisplayLoadingPanel();
            UserManager.Instance.FetchLikedVideos((clips) =>
            {
                LoadVideos(clips);
            });
        }

        public async void OnViewAppear()
        {
            // On Android or Fire TV the load waits 100 ms; elsewhere it waits one frame, and only
            // when the screen is not in portrait.
            if (AndroidTvChecker.IsAndroidOrFireTv())
            {
                await Task.Delay(100);
                // After the wait, the object may be destroyed or inactive; `this != null` uses
                // Unity's destroyed-object check, so no load starts in either case.
                if (this != null && gameObject.activeInHierarchy) Setup();
            }
            else
            {
                if (Screen.orientation != ScreenOrientation.Portrait) await Task.Yield();
                if (this != null && gameObject.activeInHierarchy) Setup();
            }
        }
    }
}
