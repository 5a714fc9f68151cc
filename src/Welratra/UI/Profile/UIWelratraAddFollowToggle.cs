/*
 * Swaps two content objects when a follow toggle changes: the following content shows while the
 * toggle is off, and the not-following content shows while it is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraAddFollowToggle : MonoBehaviour
    {
        [SerializeField] private GameObject m_FollowingContent;
        [SerializeField] private GameObject m_NotFollowingContent;

        public void OnFollowToggleChanged(Toggle toggle)
        {
            bool value = toggle.isOn;
            m_FollowingContent.SetActive(!value);
            m_NotFollowingContent.SetActive(value);
        }
    }
}
