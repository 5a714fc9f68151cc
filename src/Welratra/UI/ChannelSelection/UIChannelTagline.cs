/*
 * When enabled, fills the sibling Text with the title or the tagline of the Tunable found on the
 * nearest IChannelTunableItem parent. The serialized useTitle flag chooses which one.
 */
using UnityEngine;
using UnityEngine.UI;
using Welratra.UI.Channel;

namespace Welratra.UI.ChannelSelection {
    public class UIChannelTagline : MonoBehaviour
    {
        [Header("Parameters")]
        [SerializeField] private bool useTitle;

        void OnEnable()
        {
            var tunableItem = GetComponentInParent<IChannelTunableItem>();
            var tunable = tunableItem.Tunable;


            if (useTitle)
            {
                GetComponent<Text>().text = tunable.title;
            }
            else
            {
                GetComponent<Text>().text = tunable.tagline;
            }
          
        }
    }
}
