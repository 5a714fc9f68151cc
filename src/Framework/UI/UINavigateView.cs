/*
 * A view that checks the number of children under its child root every frame. When that number
 * changes, it treats the last child as the top view, can select it, and moves focus from the old
 * top view to the new one. Unless disabled, the back button is shown only while more than one
 * child exists.
 */
using Framework.EventSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Framework.UI
{
    public sealed class UINavigateView : UIView
    {
        [SerializeField]
        private bool m_AutoSelectTopChild = true;
        [SerializeField]
        private bool m_DonotHideIfLastItem = false;
        [SerializeField]
        private Button m_Back;

        private int m_prev_child_count;
        private UIView m_prev_top_view;

        /// <summary>
        /// Clearing the cached count and top view makes the next Update treat any existing children
        /// as new; with no children the counts match and nothing runs.
        /// </summary>
        internal override void OnEnable()
        {
            m_prev_top_view = null;
            m_prev_child_count = 0;
            base.OnEnable();
        }

        void Update()
        {
            if(!m_DonotHideIfLastItem)
            {
                m_Back?.gameObject.SetActive(ChildRoot.childCount > 1);
            }

            // Only a change in count triggers this, so reordering children without adding or
            // removing one does not move focus or selection.
            if (m_prev_child_count != ChildRoot.childCount)
            {
                var cur_view = this.TopView;
                
                if (m_AutoSelectTopChild)
                {
                    FirstSelected = cur_view != null ? cur_view.gameObject.GetComponent<Selectable>() : null;
                    if (cur_view != null)
                    {
                        EventSystem.current.SetSelectedGameObject(cur_view.gameObject);
                    }
                }

                // Example: pushing a third child makes it the top view, so the second loses focus
                // and the third gains it.
                if (m_prev_top_view != cur_view)
                {
                    m_prev_top_view?.OnFocus(false);
                    cur_view?.OnFocus(true);
                    m_prev_top_view = cur_view;
                }

                m_prev_child_count = ChildRoot.childCount;
            }
        }

        internal override void OnFocus(bool focus)
        {
            if (InFocus == focus)
            {
                return;
            }
            UpdateInFocusVariable(focus);

            if (focus)
            {
                OnCameIntoFocus();
            }
            else
            {
                OnWentOutOfFocus();
            }

            // Unlike the base version, only the top view gets the new focus state; the other
            // children keep theirs.
            TopView?.OnFocus(focus);
        }
    }
}
