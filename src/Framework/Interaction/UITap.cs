/*
 * Turns a click on its object into a tap and a quick drag into a flick, both sent up the responder chain.
 * Drags go on to the parents when nothing else on the object takes them.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.Interaction
{
    public class UITap : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        private float m_FlickMaxSeconds = 0.3f;
        [SerializeField]
        private float m_FlickMinDistance = 50f;

        /// <summary>
        /// Set when a drag begins and cleared on each press, so a click that Unity still delivers
        /// after a drag on this same object is not taken as a tap.
        /// </summary>
        private bool m_Dragging;
        /// <summary>
        /// The drag's start time and pointer position are read when the drag ends, to tell whether
        /// it was a flick.
        /// </summary>
        private float m_DragStartTime;
        private Vector2 m_DragStart;

        public void OnPointerDown(PointerEventData eventData)
        {
            m_Dragging = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (m_Dragging)
            {
                return;
            }
            var data = new WDPointerEventData(gameObject);
            // The tap is sent from this object, so handlers here and on plain views pass it on
            // until a controller or window takes it.
            WDExecuteEvents.Execute<ITapEventHandler>(gameObject, data, (x, y) => x.OnTap(data));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            m_Dragging = true;
            m_DragStartTime = Time.time;
            m_DragStart = eventData.position;
            Forward(eventData, ExecuteEvents.beginDragHandler);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Forward(eventData, ExecuteEvents.dragHandler);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Forward(eventData, ExecuteEvents.endDragHandler);
            // For example, a drag of (60, 80) pixels in 0.2 s has distance 100, which is at least
            // 50 and within 0.3 s, so it flicks with the unit direction (0.6, 0.8) that comes from
            // dividing the move by its distance.
            Vector2 move = eventData.position - m_DragStart;
            float distance = move.magnitude;
            if (Time.time - m_DragStartTime <= m_FlickMaxSeconds && distance >= m_FlickMinDistance)
            {
                var data = new WDPointerEventData(gameObject);
                WDExecuteEvents.Execute<IFlickEventHandler>(gameObject, data, (x, y) => x.OnFlick(move / distance, data));
            }
        }

        /// <summary>
        /// Unity gives a drag to this object, whose components all receive it. When no other
        /// component here handles the same event, it goes on to the nearest parent that does, so a
        /// scrolling view above still moves. When another one does, nothing is forwarded.
        /// </summary>
        private void Forward<T>(PointerEventData eventData, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            foreach (Component c in GetComponents<Component>())
            {
                if (c != this && c is T)
                {
                    return;
                }
            }
            if (transform.parent != null)
            {
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, functor);
            }
        }
    }
}
