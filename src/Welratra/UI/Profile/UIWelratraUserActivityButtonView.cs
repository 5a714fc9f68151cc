/*
 * Prefab view for one activity row. It holds the username and description texts, an avatar and a
 * video thumbnail, each with its URL image loader, and separate user and video buttons. Initialize
 * sets the two texts; the activities list fills in the images and wires the buttons.
 */
using Framework.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraUserActivityButtonView : UIView
    {
        [Header("Links")]
        [SerializeField] private TextMeshProUGUI m_UsernameText;
        [SerializeField] private Text m_DescriptionText;
        
        [Space]
        [SerializeField] private RawImage m_AvatarImage;
        [SerializeField] private UIURLImage m_AvatarURLImage;
        
        [Space]
        [SerializeField] private RawImage m_VideoThumbnail;
        [SerializeField] private UIURLImage m_VideoURLImage;

        [Space]
        [SerializeField] private Button m_UserButton;
        [SerializeField] private Button m_VideoButton;

        
        public TextMeshProUGUI usernameText => m_UsernameText;
        public RawImage avatarImage => m_AvatarImage;
        public UIURLImage avatarURLImage => m_AvatarURLImage;
        public RawImage videoThumbnail => m_VideoThumbnail;
        public UIURLImage videoURLImage => m_VideoURLImage;
        public Button userButton => m_UserButton;

        public Button videoButton => m_VideoButton;

        /// <summary>
        /// Sets only the two texts. Images and button listeners are left to the caller.
        /// </summary>
        public void Initialize(string username, string description)
        {
            m_UsernameText.text = username;
            m_DescriptionText.text = description;
        }
    }
}
