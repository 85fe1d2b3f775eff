/*
 * Turns pointer presses on the attached EventTrigger into Down, Up, Click and Holded events. Awake
 * registers press and release entries that share downTime with Update: a press sets it, and a
 * release or a hold clears it. A release within HOLD_TIME of the press raises Click. Update raises
 * Holded once a press reaches HOLD_TIME. OnDestroy strips the entries and every subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Assets.Platform.Common
{
    [RequireComponent (typeof(EventTrigger))]
    public class CustomButton : MonoBehaviour
    {
        /// <summary>
        /// Seconds separating a click from a hold, compared against differences of Time.fixedTime.
        /// </summary>
        private const float HOLD_TIME = 1f;

		private EventTrigger eventTrigger;
        private Button button;
        /// <summary>
        /// Time.fixedTime of the pending press, or 0 when none; Update treats 0 as nothing to time.
        /// </summary>
        private float downTime;

        /// <summary>
        /// Each event starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler Down = (sender, args) => { };
        public event EventHandler Up = (sender, args) => { };
        public event EventHandler Click = (sender, args) => { };
        public event EventHandler Holded = (sender, args) => { };


        private void Awake()
        {
			EventTrigger.Entry pointerDown = new EventTrigger.Entry();
			pointerDown.eventID = EventTriggerType.PointerDown;			
            pointerDown.callback.AddListener((data) =>
			{
                // A press is ignored when a Selectable here is not interactable; with no
                // Selectable every press counts.
                var select = GetComponent<Selectable>();
                if (select == null || select.interactable)
                {
                    downTime = Time.fixedTime;
                    Down(this, EventArgs.Empty);
                }
			});
            GetEventTrigger.triggers.Add(pointerDown);

			EventTrigger.Entry pointerUp = new EventTrigger.Entry();
			pointerUp.eventID = EventTriggerType.PointerUp;

			pointerUp.callback.AddListener((data) =>
			{
                // Up is raised on every release, even when the matching press was ignored.
                Up(this, EventArgs.Empty);

                // Example: press at 5.0 and release at 5.4 gives 0.4 < 1, so Click fires; after
                // Holded, downTime is 0 and the difference is the whole elapsed time, so Click is
                // normally skipped.
                if ((Time.fixedTime - downTime) < HOLD_TIME)
				{
                    Click(this, EventArgs.Empty);
                }

                downTime = 0;

			});
            GetEventTrigger.triggers.Add(pointerUp);
		}


        private void Update()
        {
            // Zeroing downTime first makes Holded fire at most once per press; press at 5.0 fires
            // it when fixed time reaches 6.0.
            if (downTime > 0 && (Time.fixedTime - downTime) >= HOLD_TIME)
            {
                downTime = 0;
                Holded(this, EventArgs.Empty);
            }
        }
  
        private void OnDestroy()
        {
            DisposeButton();
        }


        //____________________________________________________________
        // Методы

        private EventTrigger GetEventTrigger
        {
            get
            {
                if (eventTrigger == null)
                {
                    eventTrigger = GetComponent<EventTrigger>();
                }
                return eventTrigger;
            }
        }


        private Button GetButton
        {
            get
            {
                if (button == null)
                {
                    button = GetComponent<Button>();
                }
                return button;
            }
        }


        public void EnableButton (bool isEnabled)
        {
            GetButton.interactable = isEnabled;
            GetEventTrigger.enabled = isEnabled;
        }


        public void SetVisible(bool isEnabled)
        {
            // EventTrigger is required on this same object, so this shows or hides the whole
            // GameObject.
            GetEventTrigger.gameObject.SetActive(isEnabled);

        }

        private void DisposeButton()
        {
            // Always takes index 0 because each Remove shifts the list; listeners are cleared
            // before the entry is dropped.
            while (GetEventTrigger.triggers.Count > 0)
            {
                EventTrigger.Entry trigger = GetEventTrigger.triggers[0];
                trigger.callback.RemoveAllListeners();
                GetEventTrigger.triggers.Remove(trigger);
            }

            // Removes every handler, including the initial empty one.
            foreach (EventHandler handler in Down.GetInvocationList())
            {
                Down -= handler;
            }

            foreach (EventHandler handler in Up.GetInvocationList())
            {
                Up -= handler;
            }

            foreach (EventHandler handler in Click.GetInvocationList())
            {
                Click -= handler;
            }

            foreach (EventHandler handler in Holded.GetInvocationList())
            {
                Holded -= handler;
            }
        }


    }
}
