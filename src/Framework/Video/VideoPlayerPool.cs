/*
 * Keeps a pool of video players set up under POOL_ID, sized by whether the device is an Android or
 * Fire TV, and lets callers take a player that already holds a given clip ID or URL. Awake
 * initialises and fills the pool before any lookup can find a player.
 */
using Framework.Pool;
using System;
using UnityEngine;
using Norvanor.Player;

/// <summary>
/// Video player pool.
/// </summary>
namespace Framework.Video
{
    public class VideoPlayerPool : Pool<VideoPlayerPool, IPlayer>
    {
        #region Fields

        public const string POOL_ID = "VIDEO_PLAYERS";

        [Header("Parameters")]
        [SerializeField]
        private int poolSizeDevice = 2;
        [SerializeField]
        private int poolSizeTV = 1;
        [SerializeField]
        private IPlayer EditorPrefabItem;
        [SerializeField]
        private IPlayer AndroidPrefabItem;
        #endregion

        #region Properties
        public int PoolSize 
        {
            get
            {
                return AndroidTvChecker.IsAndroidOrFireTv() ? poolSizeTV : poolSizeDevice;
            }
        }
        #endregion
        #region Lifecycle

        private void Awake()
        {
            Init(VideoPlayerPool.POOL_ID);
            // Same choice as PoolSize: with the default field values, 1 player on a TV and 2 on
            // other devices.
            int itemCount = AndroidTvChecker.IsAndroidOrFireTv() ? poolSizeTV : poolSizeDevice;

            // The Editor prefab is used in the Editor, and players are allocated only in the
            // Editor or on Android.
            if (Application.isEditor)
            {
                Allocate(itemCount, EditorPrefabItem);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                if (AndroidPrefabItem == null)
                    Debug.LogError("VideoPlayer prefab item for Android not assigned");

                Allocate(itemCount, AndroidPrefabItem);
            }
        }
        #endregion
        public Tuple<int, IPlayer> GetWithClip(IPoolHandle handle, string clipID)
        {
            // Matching uses string equality on the player's VideoID; GetWithUrl does the same with
            // VideoURL.
            return GetWithPredicate(handle, p => p.Value.VideoID == clipID);
        }

        public Tuple<int, IPlayer> GetWithUrl(IPoolHandle handle, string url)
        {
            return GetWithPredicate(handle, p => p.Value.VideoURL == url);
        }
    }
}
