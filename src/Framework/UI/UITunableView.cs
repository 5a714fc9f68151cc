/*
 * A tuner: a row of items of which one is current. The owner moves it (Set quietly, SelectItem telling the views
 * above), a person selects or taps an item, or drags the row. Selecting an item sends IValueChangeEventHandler, tapping
 * or submitting it ISubmitHandler, with UITunableEventData from the tuner, up to the first view that handles it. While
 * dragged, OnDirectAction(true/false) and OnDirectValueChange(position) let a second tuner follow, which its owner then
 * puts under DirectExternalControl.
 */
using System.Collections.Generic;
using DG.Tweening;
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Framework.UI
{
    public class UITunableView : UIView, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Tooltip("Distance between two items, in pixels dragged")]
        [SerializeField]
        protected float m_ItemSize = 300f;
        [SerializeField]
        protected float m_AnimationDuration = 0.25f;

        public UnityAction<float, UITunableView> OnDirectValueChange;
        public UnityAction<bool, UITunableView> OnDirectAction;

        private readonly List<UITunableItemView> m_Items = new List<UITunableItemView>();
        private int m_CurrentIndex = -1;
        private int m_DragStartIndex;
        private float m_Value;
        private Tween m_Tween;

        public bool DirectExternalControl { get; set; }
        public int Count => m_Items.Count;
        public int CurrentIndex => m_CurrentIndex;
        public UITunableItemView Current => m_CurrentIndex >= 0 && m_CurrentIndex < m_Items.Count ? m_Items[m_CurrentIndex] : null;

        public Transform GetChildRoot() => ChildRoot;

        public void Reset()
        {
            foreach (UITunableItemView item in m_Items)
            {
                item.transform.SetParent(null, false);
                Destroy(item.gameObject);
            }
            m_Items.Clear();
            m_CurrentIndex = -1;
            m_Value = 0f;
        }

        // Puts the item last under the child root, named after its place, and shows it (item templates are kept
        // inactive, so that the parts of an item read its data when Add enables it).
        public void Add(UITunableItemView item)
        {
            item.Index = m_Items.Count;
            item.name = "item-" + item.Index;
            item.Tuner = this;
            m_Items.Add(item);
            item.transform.SetParent(GetChildRoot(), false);
            item.gameObject.SetActive(true);
            Layout(m_Value);
        }

        // Moves to a position (an item's index, fractions between items) without telling anyone; the nearest item
        // becomes current.
        public void Set(float value, bool animate)
        {
            value = Mathf.Clamp(value, 0f, System.Math.Max(0, Count - 1));
            m_CurrentIndex = Count == 0 ? -1 : Mathf.RoundToInt(value);
            m_Tween?.Kill();
            if (animate && isActiveAndEnabled)
            {
                m_Tween = DOTween.To(() => m_Value, v => Layout(m_Value = v), value, m_AnimationDuration);
            }
            else
            {
                Layout(m_Value = value);
            }
        }

        public void SelectItem(int index, bool animate)
        {
            if (index < 0 || index >= Count)
            {
                return;
            }
            bool changed = index != m_CurrentIndex;
            Set(index, animate);
            if (changed)
            {
                Send<IValueChangeEventHandler>(Current, (x, data) => x.OnValueChanged(data));
            }
        }

        internal void Submit(UITunableItemView item)
        {
            SelectItem(item.Index, true);
            Send<ISubmitHandler>(item, (x, data) => x.OnSubmit(data));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            m_DragStartIndex = m_CurrentIndex;
            OnDirectAction?.Invoke(true, this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Set(m_Value - eventData.delta.x / m_ItemSize, false);
            OnDirectValueChange?.Invoke(m_Value, this);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            int index = m_CurrentIndex;
            m_CurrentIndex = m_DragStartIndex;
            SelectItem(index, true);
            OnDirectAction?.Invoke(false, this);
        }

        // Places the items for a position: in a row, the current one in the middle.
        protected virtual void Layout(float value)
        {
            foreach (UITunableItemView item in m_Items)
            {
                item.transform.localPosition = new Vector3((item.Index - value) * m_ItemSize, 0f, 0f);
            }
        }

        private void Send<T>(UITunableItemView item, System.Action<T, UITunableEventData> send) where T : IEventSystemHandler
        {
            UITunableEventData data = new UITunableEventData(gameObject, item);
            ExecuteEvents.ExecuteHierarchy<T>(gameObject, data, (x, y) => send(x, data));
        }
    }
}
