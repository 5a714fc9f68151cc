/*
 * Journey variant of the channel tune item, adding nothing to UIChannelTuneItemView.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.UI;
using DG.Tweening;
using Norvanor.Extensions;
using Welratra.UI.Channel;

namespace Welratra.UI.Control
{
    public class UIJourneyChannelTuneItemView : UIChannelTuneItemView {}
}
