// Stand-in for the Unity UI Extensions scroll snap (UnityEngine.UI.Extensions) and the UIWidgets namespace, for the .NET build.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    // Pages are the children of the ScrollRect's content (or of this object); one page is current, and a swipe of
    // at least FastSwipeThreshold turns to the next page (to the left) or the previous one.
    public class ScrollSnapBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class SelectionPageChangedEvent : UnityEvent<int> { }

        public int StartingScreen;
        public GameObject Pagination;
        public GameObject[] ChildObjects = new GameObject[0];
        [SerializeField] SelectionPageChangedEvent m_OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
        public int FastSwipeThreshold = 100;
        protected int _currentPage;
        Vector2 m_DragStart;

        public SelectionPageChangedEvent OnSelectionPageChangedEvent
        {
            get => m_OnSelectionPageChangedEvent;
            set => m_OnSelectionPageChangedEvent = value;
        }

        protected Transform Container
        {
            get
            {
                var scroll = GetComponent<ScrollRect>();
                return scroll != null && scroll.content != null ? scroll.content : transform;
            }
        }

        protected void ReadChildObjects()
        {
            var container = Container;
            ChildObjects = new GameObject[container.childCount];
            for (int i = 0; i < ChildObjects.Length; i++) ChildObjects[i] = container.GetChild(i).gameObject;
        }

        void Awake()
        {
            if (ChildObjects == null || ChildObjects.Length == 0) ReadChildObjects();
        }

        void Start() => _currentPage = Mathf.Clamp(StartingScreen, 0, Math.Max(0, ChildObjects.Length - 1));

        public void OnBeginDrag(PointerEventData eventData) => m_DragStart = eventData.position;
        public void OnDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData)
        {
            float dx = eventData.position.x - m_DragStart.x;
            if (Math.Abs(dx) >= FastSwipeThreshold) GoToScreen(_currentPage + (dx < 0 ? 1 : -1));
        }

        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < 0 || screenIndex >= ChildObjects.Length || screenIndex == _currentPage) return;
            _currentPage = screenIndex;
            m_OnSelectionPageChangedEvent.Invoke(_currentPage);
        }
    }

    public class HorizontalScrollSnap : ScrollSnapBase
    {
        public void RemoveChild(int index, out GameObject ChildRemoved)
        {
            ChildRemoved = null;
            var container = Container;
            if (index < 0 || index >= container.childCount) return;
            var child = container.GetChild(index);
            child.SetParent(null);
            ChildRemoved = child.gameObject;
            ReadChildObjects();
            if (_currentPage > index) _currentPage--;
            _currentPage = Mathf.Clamp(_currentPage, 0, Math.Max(0, ChildObjects.Length - 1));
        }
    }
}

// A namespace with no types doesn't reach other assemblies, so it holds one internal placeholder.
namespace UIWidgets { internal static class NamespaceMarker { } }
