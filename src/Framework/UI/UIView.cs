/*
 * A UI view that links into a responder chain: its Super is a responder set explicitly or else the
 * nearest UIView above it. Views with no parent view, or whose Super is a controller, deactivate
 * their GameObject in Awake. Focus changes pass from a view down to its direct child views, which
 * pass them on in turn. Selecting the view itself moves the selection to its configured first
 * Selectable one frame later. Close sends ICloseEventHandler to this object through
 * WDExecuteEvents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework.Responders;
using Framework.EventSystems;

namespace Framework.UI
{
    [DisallowMultipleComponent]
    public class UIView : UIBehaviour, IResponder, ISelectHandler
    {
        public const bool LOG_VERBOSE = false;

        [SerializeField]
        private Selectable m_FirstSelected;
        [Tooltip("Optional* Provide a child transform as root for child views")]
        [SerializeField]
        private Transform m_CustomChildRoot;
        [SerializeField]
        private UIPresentationStyle m_PresentingStyle;

        private bool _in_focus = false;
        private IResponder _super = null;
        private Selectable _prev_selected_sub_selectable = null;

        [ContextMenu("TestSelect")]
        public void TestSelect()
        {
            GetComponent<Selectable>()?.Select();
        }

        #region ViewStateAPI
        public bool InFocus
        {
            get
            {
                return _in_focus;
            }
        }

        public bool IsRoot
        {
            get
            {
                // True when no responder was set and no view sits above, or when the set responder
                // is a controller, as UIViewController.Awake does for its RootView.
                return Super == null || Super is UIViewController;
            }
        }
        #endregion

        #region ViewAPI

        public IResponder Super
        {
            get
            {
                // Without an explicit responder, the search starts at the parent transform so this
                // view's own component is not returned; with no parent the result is null.
                if(_super == null)
                {
                    return transform.parent?.GetComponentInParent<UIView>();
                }
                return _super;
            }
        }

        public Transform ChildRoot
        {
            get
            {
                if (m_CustomChildRoot != null)
                {
                    return m_CustomChildRoot;
                }
                return transform;
            }
        }

        public virtual void Awake()
        {
            if (IsRoot)
            {
                gameObject.SetActive(false);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            // When the selected object is not this view, its Selectable is remembered and the
            // redirect to the first Selectable is skipped.
            if (eventData.selectedObject != gameObject)
            {
                _prev_selected_sub_selectable = eventData.selectedObject.GetComponent<Selectable>();
                return;
            }

            // The EventSystem refuses a new selection made inside a selection callback, so the
            // redirect runs one frame later.
            StartCoroutine(WaitAndDoAfterAFrame(() =>
            {
                if (FirstSelected != null)
                {
                    SelectSubView(m_FirstSelected);
                }
            }));
        }

        /// <summary>
        /// The Selectable must not be null, since its gameObject is read directly.
        /// </summary>
        public void SelectSubView(Selectable selectable)
        {
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        }

        public Selectable FirstSelected
        {
            get
            {
                return m_FirstSelected;
            }
            set
            {
                m_FirstSelected = value;
            }
        }

        public UIPresentationStyle Style
        {
            get
            {
                return m_PresentingStyle;
            }
            internal set
            {
                m_PresentingStyle = value;
            }
        }

        public void Close()
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            FireEvent<ICloseEventHandler>(data, (x, y) => 
            {
                x.OnClose(data);
            });
        }
        #endregion

        #region ViewHeirarchyHelperAPI
        /// <summary>
        /// Only direct children of ChildRoot that carry a UIView are returned, in sibling order.
        /// </summary>
        public List<UIView> GetChildViews()
        {
            var views = new List<UIView>();
            foreach (Transform v in ChildRoot)
            {
                var view = v.GetComponent<UIView>();
                if (view != null)
                {
                    views.Add(view);
                }
            }
            return views;
        }

        /// <summary>
        /// The last sibling under ChildRoot counts as the top; if it has no UIView the result is
        /// null, even when earlier children have one.
        /// </summary>
        internal UIView TopView
        {
            get
            {
                if (ChildRoot.childCount > 0)
                {
                    var child = ChildRoot.GetChild(ChildRoot.childCount - 1);
                    return child.GetComponent<UIView>();
                }
                return null;
            }
        }
        #endregion

        #region CallbackAPI
        internal virtual void OnEnable()
        {
            OnViewEnabled();
        }

        internal virtual void OnDisable()
        {
            OnViewDisabled();
        }
        #endregion

        #region InternalAPI
        internal void UpdateInFocusVariable(bool state)
        {
            _in_focus = state;
        }

        internal void SetSuperResponder(IResponder responder)
        {
            _super = responder;
        }

        internal virtual void OnFocus(bool focus)
        {
            // Returning when the state is unchanged stops repeated calls from running the hooks or
            // recursing again.
            if (_in_focus == focus)
            {
                return;
            }
            UpdateInFocusVariable(focus);

            if (_in_focus)
            {
                OnCameIntoFocus();
            }
            else
            {
                OnWentOutOfFocus();
            }

            // Each direct child view gets the same flag and repeats this for its own children,
            // unless it overrides OnFocus as UINavigateView does.
            GetChildViews().ForEach(x =>
            {
                x.OnFocus(_in_focus);
            });
        }
        #endregion

        protected virtual void OnViewEnabled()
        {
        }

        protected virtual void OnViewDisabled()
        {
        }


        protected virtual void OnCameIntoFocus()
        {
        }

        protected virtual void OnWentOutOfFocus()
        {
        }

        /// <summary>
        /// WaitUntil checks the predicate once per frame; the callback may be null.
        /// </summary>
        protected IEnumerator WaitAndDo(System.Func<bool> predicate, System.Action callback)
        {
            yield return new WaitUntil(predicate);
            callback?.Invoke();
        }

        private IEnumerator WaitAndDoAfterAFrame(System.Action callback)
        {
            yield return null;
            callback?.Invoke();
        }

        protected int FireEvent<T>(Framework.EventSystems.WDBaseEventData data, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            return Framework.EventSystems.WDExecuteEvents.Execute(gameObject, data, functor);
        }
    }
}
