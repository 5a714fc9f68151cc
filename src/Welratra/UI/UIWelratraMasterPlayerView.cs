/*
 * Hosts the stream view, a toolbar and an in-view channel selection panel, and routes input
 * between them. The panel is opened and dismissed through action IDs, and only while the screen
 * shape is Tall; turning away from Tall hides it. Showing activates the panel and its dismiss
 * area, makes the panel the universal control target, then tweens every child AnimateBase to 1.
 * Hiding tweens them to 0 and deactivates the panel when the first animator completes at a value
 * other than 1. Channel submits and close requests fire a dismiss action, button handlers forward
 * to the child UIStreamView, and stream item fade events fade the toolbar.
 */
using Framework;
using Framework.Animate;
using Framework.EventSystems;
using Framework.UI;
using Welratra.Analytics;
using Welratra.Component.SRDebugging;
using Welratra.Context;
using Welratra.Model;
using Welratra.UI.Channel;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Norvanor.UniversalControl;

namespace Welratra.UI
{
    public class UIWelratraMasterPlayerView : UIView, IActionWithIDEventHandler, IUniversalControl, ISubmitHandler, IStreamItemFadeEvent, Framework.Responders.ICloseEventHandler
    {
        [SerializeField]
        float m_UIFadeWaitSec = 3f;

        [SerializeField]
        private UIChannelSelectionView m_InViewChannelSelection;

        [SerializeField]
        private RectTransform m_PoolStreamRoot;

        [SerializeField]
        private GameObject m_ChannelSelectionDismissArea;
        [SerializeField]
        private GameObject m_ToolBar;


        /// <summary>
        /// This reads activeSelf, so the panel counts as open from the moment it is shown until its
        /// hide animation completes and deactivates it.
        /// </summary>
        public bool IsInViewChannelSelectionInProgess { get => m_InViewChannelSelection.gameObject.activeSelf; }

        /// <summary>
        /// The stream view is searched for on every access; if there is no child UIStreamView, the
        /// button handlers below throw.
        /// </summary>
        private UIStreamView StreamView { get => GetComponentInChildren<UIStreamView>(); }
        private UIStreamItemHandle CurrentItem { get => StreamView.CurrentItem; }
        GameObject IUniversalControl.gameObject { get => gameObject; }

        protected override void OnCameIntoFocus()
        {
            // Universal control input goes to this view whenever it gains focus.
            Singleton<Norvanor.UniversalControl.UniversalControl>.Instance.Current = this;
        }

        void OnEnable()
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            ScreenShape.Instance.OnChange += OnShapeChange;

            // The panel starts fully transparent on each enable, and the show tween raises it to
            // 1.
            m_InViewChannelSelection.GetComponent<CanvasGroup>().alpha = 0f;
        }

        void OnDisable()
        {
            // The instance may already be null when this object is disabled, so the unsubscribe is
            // guarded.
            if (ScreenShape.Instance != null)
            {
                ScreenShape.Instance.OnChange -= OnShapeChange;
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Only submits that carry ChannelSelectedEventData dismiss the panel; all other
            // submits are ignored.
            if (eventData is ChannelSelectedEventData)
            {
                var wddata = new WDBaseEventData(gameObject);
                // The dismiss is sent as an action ID event rather than hiding the panel directly.
                FireEvent<IActionWithIDEventHandler>(wddata, (IActionWithIDEventHandler x, BaseEventData y) =>
                {
                    x.OnActionWithID("DISMISS_CHANNEL_SELECTION", wddata);
                });
            }
        }

        // the in-view channel selection asks to be closed (Escape): it is dismissed as a channel's submit dismisses it
        public void OnClose(WDBaseEventData data)
        {
            var wddata = new WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(wddata, (x, y) => x.OnActionWithID("DISMISS_CHANNEL_SELECTION", wddata));
        }

        private void OnShapeChange(ScreenShape.Shape shape)
        {
            // The panel belongs only to the Tall layout, so it is hidden when the shape changes to
            // anything else while it is open.
            if (shape != ScreenShape.Shape.Tall && IsInViewChannelSelectionInProgess)
            {
                ShowInViewChannelSelectionUI(false);
            }
        }

        #region IActionWithIDEventHandler
        public void OnActionWithID(string id, WDBaseEventData data)
        {
            // Outside the Tall shape both IDs do nothing, including dismissal.
            if (ScreenShape.Instance.Current != ScreenShape.Shape.Tall)
            {
                return;
            }

            // For example, "OPEN_CHANNEL_SELECTION" received in the Tall shape logs "menuEntered"
            // and shows the panel.
            if (id == "DISMISS_CHANNEL_SELECTION")
            {
                WelratraLoggers.Instance.GeneralLogger.Log("menuExited");
                ShowInViewChannelSelectionUI(false);
            }

            if (id == "OPEN_CHANNEL_SELECTION")
            {
                WelratraLoggers.Instance.GeneralLogger.Log("menuEntered");
                ShowInViewChannelSelectionUI(true);
            }
        }

        #endregion IActionWithIDEventHandler
        private void ShowInViewChannelSelectionUI(bool show)
        {
            if (show)
            {
                m_InViewChannelSelection.gameObject.SetActive(true);
                m_ChannelSelectionDismissArea.gameObject.SetActive(true);
                Singleton<Norvanor.UniversalControl.UniversalControl>.Instance.Current = m_InViewChannelSelection;
            }

            // When hiding, the panel is still active, so its animators are included here. Indexing
            // [0] throws if there are no AnimateBase children.
            var animUI = GetComponentsInChildren<AnimateBase>();
            var uiAnim = animUI[0];
            // Only the first animator's completion decides deactivation, and a handler is added on
            // every call, both for showing and for hiding.
            uiAnim.OnComplete += OnAnimationComplete;
            foreach (var ui in animUI)
            {
                // show true tweens to 1 (visible); false tweens to 0.
                ui.Tween(show? 1 : 0);
            }
        }
        private void OnAnimationComplete(float v)//completed handling
        {
            // A completion at 1 leaves the panel active and the handler attached. Any other value,
            // such as 0 after hiding, detaches the handler and deactivates the panel and its
            // dismiss area.
            if (v == 1f) //dont deactivate if animation complete and canvas visible, hid canvas when visability = 0
                return;

            var animUI = GetComponentsInChildren<AnimateBase>();
            var uiAnim = animUI[0];

            uiAnim.OnComplete -= OnAnimationComplete;

            m_InViewChannelSelection.gameObject.SetActive(false);
            m_ChannelSelectionDismissArea.gameObject.SetActive(false);
        }

        public void OnStreamItemFade(bool state, bool animate)
        {
            FadeOutUI(state, animate);
        }
        private void FadeOutUI(bool fadeout, bool animate)
        {

            // A UIFadeAnim is expected on the toolbar object.
            var uiFadeAnim = m_ToolBar.GetComponent<UIFadeAnim>();
            if (animate)
            {
                uiFadeAnim.DoFadeAnim(fadeout);
            }
            else
            {
                // Without animation the value is set at once: a fade-out gives 0 (hidden),
                // otherwise 1.
                uiFadeAnim.Value = fadeout ? 0 : 1;
            }
        }
        private IEnumerator WaitAndDo(float sec, Action callback)
        {
            // When started as a coroutine, this waits sec seconds and then runs the callback, if
            // one was given.
            yield return new WaitForSeconds(sec);
            callback?.Invoke();
        }
        #region BUTTONS
        public void OnMenuButton()
        {
            StreamView.OnMenuButton();
        }
        public void OnNextButton()
        {
            StreamView.OnNextButton();
        }
        public void OnPreviousButton()
        {
            StreamView.OnPreviousButton();
        }
        public void OnFocus(bool focus)
        {
            StreamView.OnFocus(focus);
        }
        public void AnyKeyUp()
        {

        }

        public void OnBackButton()
        {
            // Back returns to the profile when EditProfileModel's liked-button flag is set;
            // otherwise it behaves like the menu button.
            if (SimpleSingleton<EditProfileModel>.Instance.IsLikedButtonPressed)
            {
                SimpleSingleton<PlayerModel>.Instance.OnGoingBackToProfile?.Invoke();
            }
            else
            {
                OnMenuButton();
            }
        }

        public void OnEnterButton()
        {
           
        }

        public void AnyKeyDown()
        {
           
        }
        #endregion
    }
}
