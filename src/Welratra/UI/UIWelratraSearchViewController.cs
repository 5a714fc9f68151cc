/*
 * Search screen controller that locks portrait orientation as it appears and restores
 * auto-rotation once it has gone. Each text value change is sent to the search model as a query,
 * and a submitted clip or publisher result starts playback before the screen dismisses itself.
 */
using Framework.EventSystems;
using Framework.UI;
using Framework.UI.Form;
using Welratra.Analytics;
using Welratra.Model;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Welratra.UI
{
	public class UIWelratraSearchViewController : UIViewController, IValueChangeEventHandler, ISubmitHandler
	{
		public override void OnViewWillAppear()
		{
			Screen.orientation = ScreenOrientation.Portrait;
		}

		public override void OnViewDidDisappear()
		{
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		// The file items will send an Action with Data field containing clip or channel info
		public void OnSubmit(BaseEventData data)
		{
			// Result items submit typed event data: a clip plays by id, a publisher plays as a
			// channel by branch id, and any other submit is ignored.
			if (data is UIWelratraSearchClipItem.WelratraEventClipSelected)
			{
				UIWelratraSearchClipItem.WelratraEventClipSelected _data = data as UIWelratraSearchClipItem.WelratraEventClipSelected;
				Debug.Log("UIWelratraSearchViewController: user selected a clip, " + _data.Data.title);
				Models.Instance.ClipModel.PlayClip(_data.Data.id);
				Dismiss(UITransitionStyle.UseEditorValue);
			}
			else if (data is UIWelratraSearchTunableItem.WelratraEventPublisherSelected)
			{
				UIWelratraSearchTunableItem.WelratraEventPublisherSelected _data = data as UIWelratraSearchTunableItem.WelratraEventPublisherSelected;
				Debug.Log("UIWelratraSearchViewController: user selected a publisher, " + _data.Data.title);
				Models.Instance.ChannelModel.PlayChannel(_data.Data.branchId);
				Dismiss(UITransitionStyle.UseEditorValue);
			}
		}

		public void OnValueChanged (WDBaseEventData eventData)
		{
			FormEventData _data = eventData as FormEventData;
			// Each text change runs a new search with the field's value cast to string; a
			// non-string value becomes null.
			Models.Instance.SearchModel.Find(_data.Value as string);
		}

		void OnShapeChange(ScreenShape.Shape Shape)
		{
			if (Shape == ScreenShape.Shape.Tall)
			{
				Dismiss(UITransitionStyle.UseEditorValue);
			}
		}
	}
}
