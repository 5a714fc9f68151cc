/*
 * Standard channel selection view that supplies two serialized tuner views of the same type as
 * primary and secondary; all behaviour, including index syncing between them, comes from the base
 * class.
 */
using Framework.EventSystems;
using Framework.UI;
using Welratra.Model;
using Welratra.UI.Channel;
using Welratra.UI.Control;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Welratra.UI
{
	public class UIWelratraChannelSelectionView : UIChannelSelectionView
	{
		#region Settings
		[Header("Tuners")]
		[SerializeField] UIWelratraChannelTuneView primaryTuner;
		[SerializeField] UIWelratraChannelTuneView secondaryTuner;

        internal override IChannelTuneView m_PrimaryTuner => primaryTuner;
        internal override IChannelTuneView m_SecondaryTuner => secondaryTuner;
		#endregion
	}
}
