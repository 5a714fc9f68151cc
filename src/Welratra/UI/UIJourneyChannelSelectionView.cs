/*
 * Journey variant of the channel selection view, pairing a journey tuner as primary with a
 * standard tuner as secondary. Start clears the mask image, runs the base tuner wiring, then spins
 * the wheel one full turn over two seconds and turns the mask white when the spin ends. Its
 * value-change handler keeps the base de-duplication but drops the index syncing between tuners,
 * so the tuners move together only through the direct-drive mirroring set up in the base Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Welratra.Model;
using Framework.UI;
using DG.Tweening;
using Welratra.UI.Control;
using Framework.EventSystems;
using Welratra.UI.Channel;
using Framework.UI.Form;

namespace Welratra.UI
{
	public class UIJourneyChannelSelectionView : UIChannelSelectionView
	{
		#region Settings
		[Header("Tuners")]
		[SerializeField] UIJourneyChannelTuneView primaryTuner;
		[SerializeField] UIWelratraChannelTuneView secondaryTuner;

		[Header("Animation")]
		[SerializeField] Transform wheelTransform;
		[SerializeField] Image uiMaskImage;

	    internal override IChannelTuneView m_PrimaryTuner => primaryTuner;
	    internal override IChannelTuneView m_SecondaryTuner => secondaryTuner;
        #endregion

        #region Animation

        protected override void Start()
		{
			// Alpha 0 keeps the mask invisible until the intro spin has finished.
			uiMaskImage.color = new Color(1f,1f,1f,0f);

			base.Start();

			// FastBeyond360 makes DOTween turn the full 360 degrees; a shortest-path rotation to
			// 360 would not move at all.
			wheelTransform.DORotate(new Vector3(0, 0, 360), 2, RotateMode.FastBeyond360).onComplete += OnTweenComplete;
		}

		void OnTweenComplete()
        {
			uiMaskImage.color = Color.white;
		}

		#endregion

		#region Tuner Events

		public override void OnValueChanged(WDBaseEventData eventData)
		{
			// event comes from controller view or item view - do nothing
			if (eventData.sender == gameObject)
				return;

			var tunableEventData = (UITunableEventData) eventData;

			if (tunableEventData.sender == m_PrimaryTuner.gameObject)
			{
				var bItem = (UIChannelTuneItemView) tunableEventData.Item;
				if (m_prev_changed_value != bItem.Tunable)
				{
					SendValueChange(bItem.Tunable);
					m_prev_changed_value = bItem.Tunable;
				}
			}

			if (tunableEventData.sender == m_SecondaryTuner.gameObject)
			{
				var bItem = (UIChannelTuneItemView) tunableEventData.Item;
				if (m_prev_changed_value != bItem.Tunable)
				{
					SendValueChange(bItem.Tunable);
					m_prev_changed_value = bItem.Tunable;
				}
			}
		}

		#endregion
	}
}
