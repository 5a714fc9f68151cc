/*
 * Coordinates two linked channel tuners, a primary and a secondary, that list the current
 * session's tunables. Subclasses supply the concrete tuners by overriding the two virtual tuner
 * properties, and Start then wires each tuner's direct-drive callbacks to mirror onto the other.
 * Tuner value changes are de-duplicated and re-fired from this object as channel value-change
 * events, while tuner submits and the Enter key become channel submit events. A listener chain on
 * the session manager refills both tuners whenever the active session's content changes; it is
 * attached on enable and removed on disable.
 */
using Framework.EventSystems;
using Framework.UI;
using Framework.UI.Form;
using Welratra.Model;
using Welratra.UI.Channel;
using Welratra.UI.Control;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Norvanor.UniversalControl;

namespace Welratra.UI
{
	public class UIChannelSelectionView : UIView, IUniversalControl, IValueChangeEventHandler, IEventSystemHandler, ISubmitHandler
	{
		GameObject IUniversalControl.gameObject { get => gameObject; }
		/// <summary>
		/// Last tunable reported through SendValueChange; a tuner event whose tunable equals this
		/// one is not re-sent, so repeated events for the same channel fire only once.
		/// </summary>
		internal Tunable m_prev_changed_value;

        /// <summary>
        /// Every handler here dereferences both tuner properties, so a subclass has to override
        /// both with assigned views.
        /// </summary>
        internal virtual IChannelTuneView m_PrimaryTuner { get; }
        internal virtual IChannelTuneView m_SecondaryTuner { get; }

        #region UI Events

        public void OnNextButton() => SwitchItem(1);

        public void OnPreviousButton() => SwitchItem(-1);

        public void OnBackButton()
        {
			// On Android or Fire TV the back key quits the whole application instead of closing
			// only this view.
			if (AndroidTvChecker.IsAndroidOrFireTv() == true) {
				Application.Quit();
			}
			else
				Close();
		}

        /// <summary>
        /// Enter submits the item the primary tuner currently shows, whichever tuner the user was
        /// using.
        /// </summary>
        public void OnEnterButton() => SubmitTunable(m_PrimaryTuner.Current.Tunable);
        public void OnFocus(bool focus) { }
        public void AnyKeyDown() { }
        public void AnyKeyUp() { }
        public void OnMenuButton() { }

        #endregion

        #region Tuner Events

        public void OnSubmit(BaseEventData eventData)
        {
	        // Submit events raised by SubmitTunable carry this object as sender, so the
	        // self-sender check below keeps them from being handled again here.
	        var wdEventData = eventData as WDBaseEventData;

	        // event comes from controller view or item view - do nothing
	        if (wdEventData.sender == gameObject)
	            return;

	        // A submit from either tuner is re-sent as this view's own channel submit event, built
	        // from the submitted item's tunable.
	        if (wdEventData.sender == m_PrimaryTuner.gameObject)
	        {
	            var bItem = (UIChannelTuneItemView) ((UITunableEventData) wdEventData).Item;
	            SubmitTunable(bItem.Tunable);
	        }

	        if (wdEventData.sender == m_SecondaryTuner.gameObject)
	        {
	            var bItem = (UIChannelTuneItemView) ((UITunableEventData) wdEventData).Item;
	            SubmitTunable(bItem.Tunable);
	        }
        }

        public virtual void OnValueChanged(WDBaseEventData eventData)
        {
	        // event comes from controller view or item view - do nothing
	        if (eventData.sender == gameObject)
	            return;

	        var tunableEventData = (UITunableEventData) eventData;

	        if (tunableEventData.sender == m_PrimaryTuner.gameObject)
	        {
	            var bItem = (UIChannelTuneItemView) tunableEventData.Item;
	            if (m_prev_changed_value != bItem.Tunable)
	            {
	                SendValueChange(bItem.Tunable);
	                m_prev_changed_value = bItem.Tunable;
	            }

	            // Keeps the secondary on the primary's index unless the secondary is under direct
	            // external control, where the primary's OnDirectValueChange drives it instead; the
	            // index check skips a redundant selection.
	            if (!m_SecondaryTuner.DirectExternalControl && m_SecondaryTuner.CurrentIndex != bItem.Index)
	                m_SecondaryTuner.SelectItem(bItem.Index, true);
	        }

	        if (tunableEventData.sender == m_SecondaryTuner.gameObject)
	        {
	            var bItem = (UIChannelTuneItemView) tunableEventData.Item;
	            if (m_prev_changed_value != bItem.Tunable)
	            {
	                SendValueChange(bItem.Tunable);
	                m_prev_changed_value = bItem.Tunable;
	            }

	            // Mirror of the primary branch: a change on the secondary moves the primary to the
	            // same index unless the primary is under direct external control.
	            if (!m_PrimaryTuner.DirectExternalControl && m_PrimaryTuner.CurrentIndex != bItem.Index)
	                m_PrimaryTuner.SelectItem(bItem.Index, true);
	        }
        }

        #endregion

        #region Session Events

        protected override void OnViewEnabled()
        {
	        // Only the current-session listener is added here; the per-session SessionDidChange
	        // listener is attached by CurrentSessionChanged once a session becomes current.
	        SessionManager.Instance.AddListenerCurrentSessionChanged(CurrentSessionChanged);
        }

        protected override void OnViewDisabled()
        {
	        SessionManager.Instance?.RemoveListenerCurrentSessionChanged(CurrentSessionChanged);
	        // Null-conditional calls let this run when the session manager or its current session
	        // is already null.
	        SessionManager.Instance?.CurrentSession?.RemoveListenerSessionDidChange(SessionChanged);
        }

        void CurrentSessionChanged(Session session)
        {
            session?.AddListenerSessionDidChange(SessionChanged);
        }

        internal virtual void SessionChanged(Session session)
        {
	        // Entries without a value are dropped and both tuners receive the same array, so their
	        // indices line up; e.g. [A, null, B] becomes [A, B] in each tuner.
	        var sessionTunables = session.Stream.AllTunables.Where(x => x.HasValue).Select(y => y.Value).ToArray();
	        m_PrimaryTuner.Set(sessionTunables);
	        m_SecondaryTuner.Set(sessionTunables);

	        // The selection reads the manager's current session rather than the session argument,
	        // and needs its current tunable to have a value.
	        m_PrimaryTuner.Select(SessionManager.Instance.CurrentSession.Stream.CurrentTunable.Value);
	        m_SecondaryTuner.Select(SessionManager.Instance.CurrentSession.Stream.CurrentTunable.Value);
        }

        #endregion

        #region Animations

        protected override void Start()
		{
			m_PrimaryTuner.OnDirectValueChange = (val, item ) => {
				// The driving tuner's value is clamped into the other tuner's range before
				// mirroring; e.g. value 7 with a 5-item secondary becomes 4.
				val = Mathf.Clamp(val, 0, m_SecondaryTuner.Count - 1);
				m_SecondaryTuner.Set(val, false);
			};

			m_SecondaryTuner.OnDirectValueChange = (val, item ) => {
				val = Mathf.Clamp(val, 0, m_PrimaryTuner.Count - 1);
				m_PrimaryTuner.Set(val, false);
			};

			// When direct action starts (true) the other tuner is handed to external control; when
			// it ends (false) the other tuner is set to the driving tuner's final index.
			m_PrimaryTuner.OnDirectAction = (val, item) => {
				m_SecondaryTuner.DirectExternalControl = val;
				if (!val) m_SecondaryTuner.Set(item.CurrentIndex, true);
			};

			m_SecondaryTuner.OnDirectAction = (val, item) =>
			{
				m_PrimaryTuner.DirectExternalControl = val;
				if (!val) m_PrimaryTuner.Set(item.CurrentIndex, true);
			};
		}

		void SwitchItem(int n)
		{
			// Arrow buttons step the primary index by n and clamp it; e.g. index 0 with n = -1
			// stays 0, and the last index with n = 1 stays last.
			var newIndex = m_PrimaryTuner.CurrentIndex;

			newIndex += n;
			newIndex = Mathf.Clamp(newIndex, 0, m_PrimaryTuner.Count-1);

			m_PrimaryTuner.SelectItem(newIndex, false);
			m_SecondaryTuner.SelectItem(newIndex, true);
		}

		#endregion

		#region Event Sending

		internal void SendValueChange(Tunable tunable)
        {
			// Events built here name this object as sender, which the tuner handlers above use to
			// recognise and skip them.
			var _data = new Channel.ChannelSelectedEventData(gameObject, tunable);
			FireEvent<IValueChangeEventHandler>(_data, (x, y) => x.OnValueChanged(_data));
		}

        private void SubmitTunable(Tunable tunable)
        {
			var _data = new Channel.ChannelSelectedEventData(gameObject, tunable);
			FireEvent<ISubmitHandler>(_data, (x, y) => x.OnSubmit(_data));
		}

        #endregion
    }
}
