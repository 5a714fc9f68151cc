/*
 * Event payload that carries the Tunable a channel selection refers to, along with the sender
 * passed to the base event data.
 */
using Framework.EventSystems;
using UnityEngine;

namespace Welratra.UI.Channel {
    public class ChannelSelectedEventData : WDBaseEventData
    {
        public Tunable channel;
        public ChannelSelectedEventData(GameObject sender, Tunable channel) : base(sender){
            this.channel = channel;
        }
    }
}
