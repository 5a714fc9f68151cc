/*
 * Static helpers for UI. They attach pointer callbacks to a GameObject through its EventTrigger,
 * adding the component when it is absent. They also resize a RectTransform so it keeps a target
 * width to height ratio while fitting inside its parent's rect, and one overload scales the result
 * up to reach a minimum size. The fit is computed from the parent's current rect, so the parent
 * must be a RectTransform whose layout has already been worked out when the method is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Norvanor.UI
{
	/// <summary>
	/// An utility class for UI related operations.
	/// </summary>
	public static class UIUtils
	{
		/// <summary>
		/// Add a custom action to the UI Triger's OnClick event.
		/// </summary>
		/// <param name="go">The UIElement which contains the event trigger component.</param>
		/// <param name="action">The custom action to attach.</param>
		/// <param name="arg">An argument for the custom action.</param>
		public static void AttachClickAction(GameObject go, UnityAction<object> action, object arg = null)
		{
			AttachAction(go, EventTriggerType.PointerClick, action, arg);
		}
		
		/// <summary>
		/// Add a custom action to the given event of the UI Triger.
		/// </summary>
		/// <param name="go">The UIElement which contains the event trigger component.</param>
		/// <param name="eventType">The UI event to listen to.</param>
		/// <param name="action">The custom action to attach.</param>
		/// <param name="arg">An argument for the custom action.</param>
		/// <param name="passEvent">Whether the event data is passed to the action instead of the argument.</param>
		public static void AttachAction(this GameObject go, EventTriggerType eventType, UnityAction<object> action, object arg = null, bool passEvent = false)
		{
			// An existing trigger is reused, so repeated calls accumulate entries. Attaching the
			// same action twice makes it run twice per event.
			var _eventTrigger = go.GetComponent<EventTrigger>();
			
			if (_eventTrigger == null)
			{
				_eventTrigger = go.AddComponent<EventTrigger>();
			}

			var _triger = new EventTrigger.Entry
			{
				eventID = eventType
			};
			
			// The lambda captures arg and passEvent when the action is attached. With passEvent,
			// the action receives the trigger's event data in place of arg.
			_triger.callback.AddListener((data) =>
			{
				if (passEvent)
				{
					action?.Invoke(data);
				}
				else
				{
					action?.Invoke(arg);
				}
			});

			_eventTrigger.triggers.Add(_triger);
		}
		
		/// <summary>
		/// Fixes the aspect ratio of the canvas element to the provided target dimensions by fitting the rectTransform's width/height inside the parentRect.
		/// </summary>
		/// <param name="rectTransform">The RectTransform of the MiniGame.</param>
		/// <param name="targetWidth">The width of the area MiniGame occupies.</param>
		/// <param name="targetHeight">The height of the area MiniGame occupies.</param>
		public static void FixAspectRatio(RectTransform rectTransform, int targetWidth, int targetHeight)
		{
			// The cast throws if the parent is not a RectTransform.
			var _canvasRect = ((RectTransform)rectTransform.parent).rect;
			var _parentAspect = _canvasRect.width / _canvasRect.height;
			// The division is in float, so a targetHeight of zero yields an infinite or NaN aspect
			// instead of an exception.
			var _targetAspect = (float)targetWidth / targetHeight;

			// Worked example with a 4:3 target: a 1920x1080 parent (aspect about 1.78) is wider,
			// giving 1440x1080. A 1080x1920 parent (0.5625) takes the else branch, giving
			// 1080x810.
			if (_parentAspect > _targetAspect)
			{
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 
					_canvasRect.height * _targetAspect);
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 
					_canvasRect.height);
			}
			else
			{
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 
					_canvasRect.width);
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 
					_canvasRect.width / _targetAspect);
			}
		}
		
		/// <summary>
		/// Fixes the aspect ratio of the canvas element to the provided target dimensions by fitting the rectTransform's width/height inside the parentRect.
		/// </summary>
		/// <param name="rectTransform">The RectTransform of the MiniGame.</param>
		/// <param name="targetWidth">The width of the area MiniGame occupies.</param>
		/// <param name="targetHeight">The height of the area MiniGame occupies.</param>
		/// <param name="minVector">A vector that indicates a minimum x,y dimension that is desired.</param>
		public static void FixAspectRatio(RectTransform rectTransform, int targetWidth, int targetHeight,
			Vector2 minVector)
		{
			// The minimum components are truncated to whole numbers.
			FixAspectRatio(rectTransform, targetWidth, targetHeight, (int)minVector.x, (int)minVector.y);
		}
		
		/// <summary>
		/// Fixes the aspect ratio of the canvas element to the provided target dimensions by fitting the rectTransform's width/height inside the parentRect.
		/// </summary>
		/// <param name="rectTransform">The RectTransform of the MiniGame.</param>
		/// <param name="targetWidth">The width of the area MiniGame occupies.</param>
		/// <param name="targetHeight">The height of the area MiniGame occupies.</param>
		/// <param name="minWidth">The minimum width desired.</param>
		/// <param name="minHeight">The minimum height desired.</param>
		public static void FixAspectRatio(this RectTransform rectTransform, int targetWidth, int targetHeight, int minWidth, int minHeight)
		{
			var _canvasRect = ((RectTransform)rectTransform.parent).rect;
			var _parentAspect = _canvasRect.width / _canvasRect.height;
			var _targetAspect = (float)targetWidth / targetHeight;
			var _targetWidth = 0f;
			var _targetHeight = 0f;
			
			if (_parentAspect > _targetAspect)
			{
				 _targetWidth = _canvasRect.height * _targetAspect;
				 _targetHeight = _canvasRect.height;
				
			}
			else
			{
				_targetWidth = _canvasRect.width;
				_targetHeight = _canvasRect.width / _targetAspect;
			}

			
			// Scaling by the same ratio on both axes keeps the aspect, so the result may grow
			// beyond the parent. Example: a fit of 1440x1080 with minHeight 1200 gives ratio about
			// 1.11 and a size of 1600x1200.
			if (_targetHeight < minHeight)
			{
				var _ratio = minHeight / _targetHeight;
				_targetWidth *= _ratio;
				_targetHeight = minHeight;
			}
			if (_targetWidth < minWidth)
			{
				var _ratio = minWidth / _targetWidth;
				_targetWidth = minWidth;
				_targetHeight *= _ratio;
			}
			
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 
				_targetWidth);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 
				_targetHeight);
		}
	}
}
