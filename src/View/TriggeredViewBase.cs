/*
 * Turns pointer, drag and drop input on the actionTarget RectTransform into C# events by
 * forwarding subscriptions to an EventListener found or added on that target. DoubleTap and
 * SingleTap are built on the raw pointer handlers: the first subscription hooks one internal
 * closure per gesture, and timestamps decide when subscribers run. ClenupEvents clears the
 * listener and the gesture state so the next subscription hooks again.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace View
{ 
	public class TriggeredViewBase : ViewBase
	{
		[SerializeField]
		protected RectTransform actionTarget;

		/// <summary>
		/// actionTarget must be set before subscribing, because GetActionTrigger returns null
		/// without it and these accessors dereference the result.
		/// </summary>
		public event Action PointerEnter
		{
			add { GetActionTrigger().OnPointerEnterHandler += value; }
			remove { GetActionTrigger().OnPointerEnterHandler -= value; }
		}

		public event Action PointerExit
		{
			add { GetActionTrigger().OnPointerExitHandler += value; }
			remove { GetActionTrigger().OnPointerExitHandler -= value; }
		}

		public event Action PointerDown
		{
			add { GetActionTrigger().OnPointerDownHandler += value; }
			remove { GetActionTrigger().OnPointerDownHandler -= value; }
		}

		public event Action PointerUp
		{
			add { GetActionTrigger().OnPointerUpHandler += value; }
			remove { GetActionTrigger().OnPointerUpHandler -= value; }
		}

		public event Action<BaseEventData> BeginDrag
		{
			add { GetActionTrigger().OnBeginDragExHandler += value; }
			remove { GetActionTrigger().OnBeginDragExHandler -= value; }
		}

		public event Action<BaseEventData> EndDrag
		{
			add { GetActionTrigger().OnEndDragExHandler += value; }
			remove { GetActionTrigger().OnEndDragExHandler -= value; }
		}

		public event Action<BaseEventData> Drag
		{
			add { GetActionTrigger().OnDragExHandler += value; }
			remove { GetActionTrigger().OnDragExHandler -= value; }
		}

		public event Action<BaseEventData> Drop
		{
			add { GetActionTrigger().OnDropExHandler += value; }
			remove { GetActionTrigger().OnDropExHandler -= value; }
		}


		[SerializeField]
		private int doubleClickTresholdMs = 500;
		private EventListener listener;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first press can never complete a double tap.
		/// </summary>
		private DateTime lastPressTime;
		private Action<BaseEventData> doubleTapActionHandler;
		private Action<BaseEventData> doubleTapActionInstance;

		public event Action<BaseEventData> DoubleTap
		{
			add
			{
				// The closure is hooked only once; later subscribers just join
				// doubleTapActionHandler, and removing them leaves the closure hooked.
				if (doubleTapActionInstance == null)
				{
					doubleTapActionInstance = d =>
					{
						// With the 500 ms default, presses at 0 and 300 ms fire once, on the
						// second press.
						if ((DateTime.UtcNow - lastPressTime).TotalMilliseconds < doubleClickTresholdMs)
						{
							// Pushing the time back a day makes a third quick press begin a new
							// pair instead of firing again.
							lastPressTime = DateTime.UtcNow - TimeSpan.FromDays(1);
							if (doubleTapActionHandler != null)
								doubleTapActionHandler(d);
						}
						else
							lastPressTime = DateTime.UtcNow;
					};

					GetActionTrigger().OnPointerDownExHandler += doubleTapActionInstance;
				}

				doubleTapActionHandler += value;
			}
			remove
			{
				doubleTapActionHandler -= value;
			}
		}

		
		private DateTime singleTapPressTime;
		private Action<BaseEventData> singleTapActionHandler;
		private Action<BaseEventData> singleTapDownInstance;

		public event Action<BaseEventData> SingleTap
		{
			add
			{
				if (singleTapDownInstance == null)
				{
					singleTapDownInstance = d =>
					{
						singleTapPressTime = DateTime.UtcNow;
					};
					GetActionTrigger().OnPointerDownExHandler += singleTapDownInstance;
					// Starting a drag voids the pending tap by ageing the press time, so the next
					// pointer-up is treated as a long press.
					GetActionTrigger().OnBeginDragHandler += () =>
					{
						if ((DateTime.UtcNow - singleTapPressTime).TotalMilliseconds < 500) Log.D("Begin dragg killed singletap event");
						singleTapPressTime = DateTime.UtcNow - TimeSpan.FromDays(1);
					};
					GetActionTrigger().OnPointerUpExHandler += d =>
					{
						// Uses a fixed 500 ms, not doubleClickTresholdMs: down at 0 and up at 450
						// fires, up at 600 does not.
						if ((DateTime.UtcNow - singleTapPressTime).TotalMilliseconds >= 500)
						{
							Log.D("Singletap was long ({0} miliseconds), break", (DateTime.UtcNow - singleTapPressTime).TotalMilliseconds);
							return;
						}
						// Ageing the press time stops a second pointer-up without a new press from
						// firing again.
						singleTapPressTime = DateTime.UtcNow - TimeSpan.FromDays(1);
						if (singleTapActionHandler != null)
							singleTapActionHandler(d);
					};
				}

				singleTapActionHandler += value;
			}
			remove
			{
				singleTapActionHandler -= value;
			}
		}


		EventListener GetActionTrigger()
		{
			if (actionTarget == null) return null;
			if (listener == null)
			{
				listener = actionTarget.GetComponent<EventListener>();
				// Adds a listener when the target has none, so subscriptions always have a
				// receiver.
				if (listener == null)
					listener = actionTarget.gameObject.AddComponent<EventListener>();
			}
			return listener;
		}

		public override void ClenupEvents()
		{
			base.ClenupEvents();
			var l = GetActionTrigger();
			if (l != null) l.ClearCallbacks();
			// Nulling the instance fields lets the next DoubleTap or SingleTap subscription hook a
			// fresh closure.
			doubleTapActionInstance = null;
			doubleTapActionHandler = null;
			singleTapDownInstance = null;
			singleTapActionHandler = null;
		}
	}
}
