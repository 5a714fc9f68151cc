/*
 * Builds the journey tunable list from Tunable data and exposes it through IChannelTuneView. Set
 * rebuilds the children, with the first nine tunables using m_Prefab and the rest using
 * m_OtherTune_Prefab. Select and GetIndexOf locate items by branchId, and the interface members
 * forward to the base callbacks and gameObject.
 */
using UnityEngine;
using Framework.EventSystems;
using UnityEngine.EventSystems;
using Framework.UI;
using UnityEngine.Events;
using DG.Tweening;
using Norvanor.UI;
using UnityEngine.UI;
using Welratra.UI.Channel;

namespace Welratra.UI.Control
{
    public class UIJourneyChannelTuneView : UIJourneyTunableView, IChannelTuneView
    {
        [SerializeField] UIChannelTuneItemView m_Prefab;
        [SerializeField] UIChannelTuneItemView m_OtherTune_Prefab;

        public void Set(Tunable[] tunables)
        {
            // Clearing first keeps the counter and the children in step, so the prefab choice
            // depends only on each tunable's position in this array.
            Reset();
            int i = 0;
            foreach (var tunable in tunables)
            {
                UIChannelTuneItemView item;
                // i counts the tunables added so far, so indices 0 through 8 use m_Prefab; with 12
                // tunables the last three come from m_OtherTune_Prefab.
                if(i<9)
                    item = Instantiate(m_Prefab);
                else
                    item = Instantiate(m_OtherTune_Prefab);
                item.Set(tunable);
                Add(item);
                i++;
            }
        }

        public void Select(Tunable tunable)
        {
            int index = GetIndexOf(tunable);
            if (index != -1)
            {
                // This treats the Index from GetIndexOf as a sibling position, so each item's
                // Index must match its place under the child root.
                GetChildRoot().GetChild(index).GetComponent<UIChannelTuneItemView>().Select();
            }
        }

        public int GetIndexOf(Tunable tunable)
        {
            foreach (Transform item in GetChildRoot())
            {
                UIChannelTuneItemView childItem = item.gameObject.GetComponent<UIChannelTuneItemView>();
                // Only branchId is compared, so the first child carrying that id is returned; -1
                // means no child matched.
                if (childItem.Tunable.branchId == tunable.branchId)
                {
                    return childItem.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Typed view of the base Current; the as cast gives null for any other item type.
        /// </summary>
        public new UIChannelTuneItemView Current { get { return base.Current as UIChannelTuneItemView; } }
        UnityAction<float, UITunableView> IChannelTuneView.OnDirectValueChange
        {
            get
            {
                return OnDirectValueChange;
            }

            set
            {
                OnDirectValueChange = value;
            }
        }

        UnityAction<bool, UITunableView> IChannelTuneView.OnDirectAction
        {
            get
            {
                return OnDirectAction;
            }

            set
            {
                OnDirectAction = value;
            }
        }

        GameObject IChannelTuneView.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }
}
