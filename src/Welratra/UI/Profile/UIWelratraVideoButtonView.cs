/*
 * Holds the references of one video entry's prefab and exposes them as read-only properties, so
 * code that instantiates the prefab, such as the video grid, can attach click listeners and fill
 * labels.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraVideoButtonView : UIView
    {
        [Space]
        [SerializeField] private Button m_VideoButton = default;
        [SerializeField] private Text m_TitleText = default;
        [SerializeField] private Text m_PublisherText = default;
        [SerializeField] private Text m_DurationText = default;

        [Space]
        [SerializeField] private Button m_OptionsButton = default;

        public Button videoButton => m_VideoButton;
        public Text titleText => m_TitleText;
        public Text publisherText => m_PublisherText;
        public Text durationText => m_DurationText;
        public Button optionButton => m_OptionsButton;
    }
}
