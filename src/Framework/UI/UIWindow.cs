/*
 * The root of the responder chain. It presents its first child view controller at start, and presents, adds to
 * containers and dismisses view controllers: parents them, shows or hides their root views (at once or fading),
 * calls their appear and disappear callbacks and their parents' child callbacks, and moves the focus to the topmost
 * view. A presented controller hides the one it covers unless it is presented Partial. A controller's object is
 * active from its presentation until its dismissal.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Framework.EventSystems;
using Framework.Responders;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Framework.UI
{
    public class UIWindow : MonoBehaviour, IResponder, IPresentVCEventHandler
    {
        /// <summary>
        /// Used when a caller passes UseEditorValue, as Start does for the first controller; Fade
        /// swaps it in.
        /// </summary>
        [SerializeField]
        private UITransitionStyle m_Transition = UITransitionStyle.Fade;
        /// <summary>
        /// Seconds a fade lasts; zero or less makes every transition instant, whatever style is
        /// asked for.
        /// </summary>
        [SerializeField]
        private float m_Duration = 0.25f;

        /// <summary>
        /// The first child of the window's transform that carries a UIViewController. Refocus walks
        /// down from it, so with no such child focus never moves.
        /// </summary>
        private UIViewController m_Root;
        /// <summary>
        /// The view that last got OnFocus(true), kept so that focus callbacks fire only when the
        /// focused view changes.
        /// </summary>
        private UIView m_Focused;
        /// <summary>
        /// One running tween per view. A new Fade on a view kills the old tween, and DOTween does
        /// not run the OnComplete of a killed tween, so the old fade's done callback never runs.
        /// </summary>
        private readonly Dictionary<UIView, Tween> m_Fades = new Dictionary<UIView, Tween>();

        public IResponder Super => null;

        private void Start()
        {
            // Each child overwrites m_Root with its own lookup, so when no child has a controller
            // m_Root ends null and the Present below returns at once.
            foreach (Transform child in transform)
            {
                m_Root = child.GetComponent<UIViewController>();
                if (m_Root != null)
                {
                    break;
                }
            }
            // Inactive objects are included, so every controller that no parent presents is tied
            // to the window before the first presentation.
            foreach (UIViewController vc in GetComponentsInChildren<UIViewController>(true))
            {
                if (vc.ParentViewController == null)
                {
                    vc.SetParentWindow(this);
                }
            }
            // With no parent there is nothing to cover, so nothing is hidden and only the root's
            // own callbacks run.
            Present(m_Root, null, UIPresentationStyle.None, UITransitionStyle.UseEditorValue, false);
        }

        public void OnPresentViewController(UIViewController vc, UIViewController presenter, UIPresentationStyle style, UITransitionStyle transition)
        {
            Present(vc, presenter, style, transition, false);
        }

        public void OnAddChildViewController(UIViewController vc, UIContainerController container, UIPresentationStyle style, UITransitionStyle transition)
        {
            // The true flag makes an empty container count as covering nothing, where a plain
            // presenter counts as covering itself.
            Present(vc, container, style, transition, true);
        }

        public void OnDismissViewController(UIViewController presented, UIViewController presenter, UITransitionStyle transition)
        {
            // Only the direct child of presenter can be dismissed by it. A null or any other pair
            // is ignored without callbacks.
            if (presented == null || presenter == null || presented.ParentViewController != presenter)
            {
                return;
            }
            bool container = presenter is UIContainerController;
            // The presenter hears of the dismissal first, then the dismissed controller. Detach
            // then also removes everything it presents, and hides each of those at once.
            presenter.ChildWillDismiss(presented);
            presented.OnViewWillDisappear();
            presented.WillMove(null);
            Detach(presented);
            presenter.SetPresented(null);
            // TopChild is asked after Detach so that it finds the controller presented before the
            // dismissed one. If presenter P showed A and then B, dismissing B reveals A. With no
            // child left, a plain presenter reveals itself and a container reveals nothing.
            UIViewController revealed = TopChild(presenter) ?? (container ? null : presenter);
            // The presenter's record points back at the revealed child. When the presenter reveals
            // itself, the record stays null.
            if (!container && revealed != presenter)
            {
                presenter.SetPresented(revealed);
            }
            presented.DidMove(null);

            // A controller that was not hidden, such as one left visible under a Partial
            // presentation, gets no appear callbacks.
            bool reveal = revealed != null && !Visible(revealed.RootView);
            if (reveal)
            {
                revealed.OnViewWillAppear();
                // Shown at once, before the fade-out starts, so it is already in place under the
                // fading view.
                SetVisible(revealed.RootView, true);
            }
            // These callbacks wait for the end of the fade. With DoNotAnimate, a zero duration or
            // no root view they run straight away.
            Fade(presented.RootView, false, transition, () =>
            {
                presented.OnViewDidDisappear();
                // The object is deactivated only after the fade, so the fade stays visible while
                // it runs.
                presented.gameObject.SetActive(false);
                Refocus();
                // Checked again because another fade may have hidden the revealed view while this
                // one ran.
                if (reveal && Visible(revealed.RootView))
                {
                    revealed.OnViewDidAppear();
                }
                presenter.ChildDidDismiss(presented);
            });

            // A container left with no child asks to be dismissed itself, through an event sent to
            // its own object. This happens right away, not after the fade.
            if (container && revealed == null)
            {
                var data = new WDBaseEventData(gameObject);
                WDExecuteEvents.Execute<IDismissParentContainerEventHandler>(presenter.gameObject, data, (x, y) => x.OnDismissParentContainer(data));
            }
        }

        private void Present(UIViewController vc, UIViewController parent, UIPresentationStyle style, UITransitionStyle transition, bool container)
        {
            if (vc == null)
            {
                return;
            }
            UIViewController current = vc.ParentViewController;
            // A controller that is already the top child of some parent is first dismissed from it
            // without animation, so presenting it again moves it. A controller that sits under
            // another child is not dismissed first.
            if (current != null && TopChild(current) == vc)
            {
                OnDismissViewController(vc, current, UITransitionStyle.DoNotAnimate);
            }
            vc.gameObject.SetActive(true);
            // None means the style is taken from the root view. With no root view it stays None.
            if (style == UIPresentationStyle.None && vc.RootView != null)
            {
                style = vc.RootView.Style;
            }
            // Reads as parent == null ? null : (TopChild(parent) ?? (container ? null : parent)).
            UIViewController covered = parent == null ? null : TopChild(parent) ?? (container ? null : parent);
            // Only a None presentation hides what it covers, so Partial keeps it visible.
            // Presenting a controller over itself hides nothing.
            bool hide = covered != null && covered != vc && style == UIPresentationStyle.None;

            vc.WillMove(parent);
            if (parent != null)
            {
                vc.SetPresentingParent(parent);
                // TopChild scans the parent's children from the end, so vc must be last for later
                // lookups to treat it as the top child.
                vc.transform.SetAsLastSibling();
                parent.SetPresented(vc);
            }
            else
            {
                vc.SetParentWindow(this);
            }
            vc.DidMove(parent);
            parent?.ChildWillShow(vc);
            if (hide)
            {
                // The covered controller hears that it will disappear before vc hears that it will
                // appear.
                covered.OnViewWillDisappear();
            }
            vc.OnViewWillAppear();
            Fade(vc.RootView, true, transition, () =>
            {
                // the covered one goes only if vc is still presented over it
                if (hide && vc.ParentViewController == parent)
                {
                    // Hidden only when the fade-in ends, so it stays behind vc while vc fades in.
                    SetVisible(covered.RootView, false);
                    covered.OnViewDidDisappear();
                }
                Refocus();
                // A later fade may have hidden vc before this one finished, and then it gets no
                // did-appear callback.
                if (Visible(vc.RootView))
                {
                    vc.OnViewDidAppear();
                }
                parent?.ChildDidShow(vc);
            });
        }

        // Takes a controller and everything it presents out of the hierarchy of presentation, back under the window.
        private void Detach(UIViewController vc)
        {
            UIViewController child;
            // Each pass detaches the deepest controllers first through the recursion. The
            // recursive Detach cuts the child from vc, so the next TopChild finds the one under
            // it, and the loop ends when none is left.
            while ((child = TopChild(vc)) != null)
            {
                // Only children that were shown get the disappear callbacks.
                bool shown = Visible(child.RootView);
                if (shown)
                {
                    child.OnViewWillDisappear();
                }
                Detach(child);
                vc.SetPresented(null);
                if (shown)
                {
                    // DoNotAnimate hides the view and calls OnViewDidDisappear at once. It also
                    // kills any fade still running on that view.
                    Fade(child.RootView, false, UITransitionStyle.DoNotAnimate, child.OnViewDidDisappear);
                }
                // Children are deactivated here. vc itself is not; its caller does that after vc's
                // own fade.
                child.gameObject.SetActive(false);
            }
            vc.SetPresentingParent(null);
            vc.SetParentWindow(this);
        }

        // The last controller presented by parent.
        private static UIViewController TopChild(UIViewController parent)
        {
            // Children whose ParentViewController is another controller are skipped, such as those
            // already detached. With none left the result is null.
            for (int i = parent.transform.childCount - 1; i >= 0; i--)
            {
                UIViewController vc = parent.transform.GetChild(i).GetComponent<UIViewController>();
                if (vc != null && vc.ParentViewController == parent)
                {
                    return vc;
                }
            }
            return null;
        }

        // Gives the focus to the root view of the last visible controller down the line of presented ones.
        private void Refocus()
        {
            if (m_Root == null)
            {
                return;
            }
            UIView view = null;
            // The walk goes past hidden controllers. If the root is visible, A is hidden and B is
            // visible, B gets the focus.
            for (UIViewController vc = m_Root; vc != null; vc = TopChild(vc))
            {
                if (Visible(vc.RootView))
                {
                    view = vc.RootView;
                }
            }
            // Nothing is called when the focus stays on the same view, which also covers two nulls
            // in a row.
            if (view == m_Focused)
            {
                return;
            }
            if (m_Focused != null)
            {
                m_Focused.OnFocus(false);
            }
            m_Focused = view;
            if (view != null)
            {
                view.OnFocus(true);
                // A view under an inactive parent still gets OnFocus(true), but it is not made the
                // selected object.
                if (view.gameObject.activeInHierarchy)
                {
                    EventSystem.current.SetSelectedGameObject(view.gameObject);
                }
            }
        }

        private void Fade(UIView view, bool show, UITransitionStyle transition, Action done)
        {
            // With no view there is nothing to animate, so the callback runs at once.
            if (view == null)
            {
                done();
                return;
            }
            if (m_Fades.TryGetValue(view, out Tween running))
            {
                running.Kill();
                m_Fades.Remove(view);
            }
            if (transition == UITransitionStyle.UseEditorValue)
            {
                transition = m_Transition;
            }
            CanvasGroup group = view.GetComponent<CanvasGroup>();
            // The instant path resets alpha to 1 so that a fade killed halfway does not leave the
            // view half transparent.
            if (transition != UITransitionStyle.Fade || m_Duration <= 0f)
            {
                if (group != null)
                {
                    group.alpha = 1f;
                }
                SetVisible(view, show);
                done();
                return;
            }
            if (group == null)
            {
                // The CanvasGroup is added on the first fade of a view and kept afterwards.
                group = view.gameObject.AddComponent<CanvasGroup>();
            }
            // A fade-in starts transparent and active. A fade-out leaves the view active until the
            // tween ends.
            if (show)
            {
                group.alpha = 0f;
                SetVisible(view, true);
            }
            // Fading out over 0.25 s takes alpha from 1 to 0, then hides the view and puts alpha
            // back to 1, so a later instant show is opaque.
            m_Fades[view] = DOTween.To(() => group.alpha, a => group.alpha = a, show ? 1f : 0f, m_Duration).SetTarget(group).OnComplete(() =>
            {
                m_Fades.Remove(view);
                SetVisible(view, show);
                group.alpha = 1f;
                done();
            });
        }

        private static bool Visible(UIView view)
        {
            // Uses the object's own active flag, so a view under an inactive parent still counts
            // as visible.
            return view != null && view.gameObject.activeSelf;
        }

        private static void SetVisible(UIView view, bool visible)
        {
            // Nothing happens when the view is already in the asked state, so no activation
            // callbacks run twice.
            if (view == null || view.gameObject.activeSelf == visible)
            {
                return;
            }
            view.gameObject.SetActive(visible);
            if (visible && !view.gameObject.activeSelf)
            {
                // a root view hides itself in its first Awake
                view.gameObject.SetActive(true);
            }
        }
    }
}
