/*
 * Asks the copy component to copy a file when the view wakes, then points the video player at the
 * copied local path and enables it.
 */
using Framework.UI;
using UnityEngine;

namespace Welratra.UI.SignUp
{
    public class UIIntroVideoView : UIView
    {
        [SerializeField] private SimpleVideoPlayer m_VideoPlayer;
        [SerializeField] private CopyAndEnable m_CopyAndEnable;

        public override void Awake()
        {
            base.Awake();
            // Subscribing before Copy() means a copy that reports completion during that call is
            // still caught.
            m_CopyAndEnable.OnCopied += OnFileCopied;
            m_CopyAndEnable.Copy();
        }

        void OnFileCopied(string filepath)
        {
            m_VideoPlayer.SetVideoURL("file://" + filepath);
            m_VideoPlayer.enabled = true;
        }
    }
}
