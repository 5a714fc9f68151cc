/*
 * List item that holds one Tunable, which the channel tune views read back to match items by
 * branchId.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.UI;
using DG.Tweening;
using Norvanor.Extensions;
using Welratra.UI.Channel;

namespace Welratra.UI.Control
{
    public class UIChannelTuneItemView : UITunableItemView, IChannelTunableItem
    {
        private Tunable m_Tunable;
        public Tunable Tunable { get { return m_Tunable; } }
        public void Set(Tunable tunable)
        {            
            m_Tunable = tunable;
        }
    }
}
