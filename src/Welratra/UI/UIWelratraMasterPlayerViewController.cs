/*
 * Top-level player controller that turns action IDs into presented modals and screens, and applies
 * channel choices to the current session's stream. Channel submits apply at once, while value
 * changes apply after a one-second wait that each new change restarts; both remember the channel
 * for later reuse. Profile navigation, also triggered by the player model's back-to-profile event,
 * picks the login, Android TV or standard profile screen. A focus flag follows this controller's
 * own appearance and its children being shown or dismissed.
 */
using Framework.UI;
using System.Collections;
using UnityEngine;
using Welratra.UI.Native;
using UnityEngine.EventSystems;
using Framework.EventSystems;
using Framework.UI.Form;
using Welratra.Analytics;
using Welratra.UI.Login;
using Welratra.Model;
using Welratra.UI.Profile;

// keeps track of the current channel
namespace Welratra.UI
{
	public class UIWelratraMasterPlayerViewController : UIViewController, IActionWithIDEventHandler, ISubmitHandler, IValueChangeEventHandler
	{

		[SerializeField] UINavigationController m_WelratraSettingsViewController;
		[SerializeField] UIModalChannelSelectViewController m_ChannelSelectionVC;
		[SerializeField] UIViewController m_OneShotAnimationVC;
		[SerializeField] UIWelratraProfileViewController m_WelratraProfileViewController;
		[SerializeField] UIWelratraAndroidTVProfileViewController m_WelratraAndroidTVProfileViewController;
		[SerializeField] UIWelratraLoginViewController m_WelratraLoginViewController;
		[SerializeField] UIWelratraDialogBoxViewController m_DialogBoxViewController;
		[SerializeField] UIWelratraSearchViewController m_WelratraSearchViewController;

		bool _inFocus = false;
		/// <summary>
		/// Latest channel from a submit or value change; DISMISS_CHANNEL_SELECTION re-applies it
		/// when the channel modal is not the presented view.
		/// </summary>
		Tunable m_last_selected_channel;

		void Start()
		{
			// Paired with the unsubscribe in OnDestroy so the singleton model holds no handler
			// after this controller is destroyed.
			SimpleSingleton<PlayerModel>.Instance.OnGoingBackToProfile += GoToProfile;
		}

		void OnDestroy()
		{
			SimpleSingleton<PlayerModel>.Instance.OnGoingBackToProfile -= GoToProfile;
		}

		public void OnActionWithID(string id, WDBaseEventData data)
        {
			Debug.Log("UIWelratraMasterPlayerViewController: Action Recieved, " + id);

			// Unrecognised IDs fall through the switch and do nothing.
			switch (id)
			{
				case "OPEN_SEARCH":
					PresentAsModal(m_WelratraSearchViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
					break;

				case "OPEN_SETTINGS":
					SimpleSingleton<EditProfileModel>.Instance.IsLikedButtonPressed = false;
					PresentAsModal(m_WelratraSettingsViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
					break;

				//open UIChannelSelectionView on top
				case "OPEN_CHANNEL_SELECTION":
					// Only wide screens get channel selection; on any other shape the case ends
					// without presenting anything.
					if (ScreenShape.Instance.Current != Framework.UI.ScreenShape.Shape.Wide)
					{
						// the current phone UI is not wide so dont show channel selection
						break;
					}

					// present on top
					PresentAsModal(m_ChannelSelectionVC, UITransitionStyle.UseEditorValue, UIPresentationStyle.Partial);
                    break;


				//close UIChannelSelectionView
				case "DISMISS_CHANNEL_SELECTION":
					// Cancels a pending delayed value change so it cannot fire after the
					// dismissal.
					StopAllCoroutines();

                    // With the modal up it is dismissed without animation; otherwise the
                    // remembered channel is applied immediately. Either way the one-shot animation
                    // is presented next.
                    if (PresentedView == m_ChannelSelectionVC)
                        DismissPresented(UITransitionStyle.DoNotAnimate);
                    else                    
                        SessionManager.Instance.CurrentSession.Stream.SetCurrentTunable(m_last_selected_channel);                    

                    // show animation
                    PresentAsModal(m_OneShotAnimationVC, UITransitionStyle.UseEditorValue, UIPresentationStyle.Partial);
					break;

				// move to profile page
				case "OPEN_PROFILE":
					GoToProfile();
					break;

				case "PROVIDER_ACTION":
					PresentAsModal(m_DialogBoxViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
					break;
			}
		}

		public void OnSubmit(BaseEventData eventData)
		{
			// Submits carrying any other event data type are ignored.
			if (eventData is Channel.ChannelSelectedEventData)
			{
				StopAllCoroutines();
				m_last_selected_channel = (eventData as Channel.ChannelSelectedEventData).channel;
				Debug.Log("UIWelratraMasterPlayerViewController: Channel Selection Submit recieved: " + m_last_selected_channel.branchId);
				SessionManager.Instance.CurrentSession?.Stream.SetCurrentTunable(m_last_selected_channel);
			}
		}

		public void OnValueChanged(WDBaseEventData eventData)
        {
			// Restarting the wait on each change means a quick run of changes applies only the
			// last; e.g. changes at 0 s and 0.4 s apply the second at 1.4 s.
			StopAllCoroutines();
			m_last_selected_channel = (eventData as Channel.ChannelSelectedEventData).channel;
			Debug.Log("UIWelratraMasterPlayerViewController: Channel Selection Value Change recieved: " + m_last_selected_channel.branchId);
			StartCoroutine(WaitAndDo(1f, () => SessionManager.Instance.CurrentSession.Stream.SetCurrentTunable(m_last_selected_channel)));
		}


		IEnumerator WaitAndDo( float sec, System.Action callback)
        {
			yield return new WaitForSeconds(sec);
			callback?.Invoke();
        }

		void GoToProfile()
		{
            // OnViewDidDisappear is called directly in both branches to clear the focus flag
            // before the parent shows the next screen.
            if (LoginManager.Instance.isAnonymousUser)
            {
                // No user Profile in guest mode. Open the login view controller
                OnViewDidDisappear();
                ParentViewController.Show(m_WelratraLoginViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
            }
            else
            {
                OnViewDidDisappear();
                if (AndroidTvChecker.IsAndroidOrFireTv())
                {
					// Only the Android TV profile path resets the liked-button flag before
					// showing.
					SimpleSingleton<EditProfileModel>.Instance.IsLikedButtonPressed = false;
					ParentViewController.Show(m_WelratraAndroidTVProfileViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                }
                else
                {
					ParentViewController.Show(m_WelratraProfileViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                }
            }
        }
        #region Application Life Cycle
        public override void OnViewDidAppear()
        {
			_inFocus = true;
		}
		public override void OnViewDidDisappear()
        {
			_inFocus = false;
		}

		/// <summary>
		/// Focus returns when a presented child is dismissed and is lost when one is shown.
		/// </summary>
		public override void ChildDidDismiss(UIViewController child)
		{
			_inFocus = true;
		}

		public override void ChildDidShow(UIViewController child)
		{
			base.ChildDidShow(child);
			_inFocus = false;
		}
        #endregion
    }
}
