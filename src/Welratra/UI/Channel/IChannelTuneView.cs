/*
 * A channel tuner of the channel selection: its channels, the one selected, and the direct control shared with
 * another tuner.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using Welratra.UI.Control;

namespace Welratra.UI.Channel
{
    public interface IChannelTuneView
    {
        GameObject gameObject { get; }
        UnityAction<float, UITunableView> OnDirectValueChange { get; set; }
        UnityAction<bool, UITunableView> OnDirectAction { get; set; }
        UIChannelTuneItemView Current { get; }
        int CurrentIndex { get; }
        int Count { get; }
        bool DirectExternalControl { get; set; }
        void Set(Tunable[] tunables);
        void Set(float value, bool animate);
        void Select(Tunable tunable);
        void SelectItem(int index, bool animate);
    }
}
