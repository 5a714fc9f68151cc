/*
 * Modal controller that applies channel choices from its channel selection view to the current
 * session's stream. A submit applies the chosen tunable at once and asks the responder chain to
 * dismiss channel selection. A value change applies its tunable only after a one-second wait that
 * each new change restarts. While shown it hands universal control to its view and dismisses
 * itself when the screen turns tall.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Framework.UI;
using System;
using Framework.EventSystems;
using Welratra.Analytics;
using UnityEngine.UI;
using Welratra.Model;
using Framework.UI.Form;
using Welratra.Model.Profile;
using System.Collections;
using Norvanor.UI;
using Norvanor.UniversalControl;

namespace Welratra.UI
{

	public class UIModalChannelSelectViewController : UIViewController, ISubmitHandler, IValueChangeEventHandler
	{

		public void OnSubmit(BaseEventData eventData)
        {
			// Cancels any delayed value change so it cannot overwrite the submitted channel
			// afterwards.
			StopAllCoroutines();
			Tunable branch = (eventData as Channel.ChannelSelectedEventData).channel;
			Debug.Log("UIWelratraModalChannelSelectViewController: Channel Selection Submit recieved: " + branch.branchId);
			SessionManager.Instance.CurrentSession.Stream.SetCurrentTunable(branch);

			var wddata = new WDBaseEventData (this.gameObject);
			// The master player controller's OnActionWithID handles this ID by dismissing this
			// modal when it is the presented view.
			this.SendEventViaResponderChain<IActionWithIDEventHandler>(wddata, (x, y) => x.OnActionWithID("DISMISS_CHANNEL_SELECTION", wddata));
		}

		public void OnValueChanged(WDBaseEventData eventData)
        {
			// Debounce: changes at 0 s and 0.5 s leave only the second, applied at 1.5 s.
			StopAllCoroutines();
			Tunable channel = (eventData as Channel.ChannelSelectedEventData).channel;
			Debug.Log("UIWelratraModalChannelSelectViewController: Channel Selection Value Change recieved: " + channel.branchId);
			StartCoroutine(WaitAndDo(1f, () => SessionManager.Instance.CurrentSession.Stream.SetCurrentTunable(channel )));
		}

		void OnShapeChange(ScreenShape.Shape Shape)
        {
			if (Shape == ScreenShape.Shape.Tall)
            {
				Dismiss(UITransitionStyle.UseEditorValue);
			}
		}

		public override void OnViewDidAppear()
		{
			// Universal control input goes to the first IUniversalControl found under the root
			// view, such as a channel selection view.
			Singleton<UniversalControl>.Instance.Current = this.RootView.GetComponentInChildren<IUniversalControl>();
			ScreenShape.Instance.OnChange += OnShapeChange;
			Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("menuEntered", false);
        }

		public override void OnViewWillDisappear()
		{
			ScreenShape.Instance.OnChange -= OnShapeChange;
			Singleton<WelratraLoggers>.Instance.GeneralLogger.Log("menuExited", false);
		}

		IEnumerator WaitAndDo(float sec, Action callback)
		{
			yield return new WaitForSeconds(sec);
			callback?.Invoke();
		}
	}
}
