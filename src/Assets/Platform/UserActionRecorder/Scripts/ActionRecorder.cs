/*
 * Records left-click or first-touch press and release events, with a UTC timestamp and screen
 * position, into an in-memory list that lasts for the lifetime of the app. At Awake the recorder
 * picks a touch listener on iOS and Android and a mouse listener elsewhere, and hands it AddAction
 * as the sink. Each frame, Update calls the listener's Tick, which polls Unity's Input and pushes
 * any new UserAction back through that delegate.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.Common;
using UnityEngine;

namespace Assets.Platform.UserActionRecorder.Scripts
{
    public class ActionRecorder : MonoBehaviour
    {
        private IActionListener _actionListener;
        private List<UserAction> _actionList = new List<UserAction>();

        private void Awake()
        {
            // Keeps this recorder and its list alive across scene loads, so actions from every
            // scene go into the same list.
            DontDestroyOnLoad(this);
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    _actionListener = new DeviceActionListener(AddAction);
                    break;
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.WindowsEditor:
                    _actionListener = new PcActionListener(AddAction);
                    break;
                // Unlisted platforms still get the mouse listener, so recording goes on, but an
                // error is logged.
                default:
                    _actionListener = new PcActionListener(AddAction);
                    Debug.LogError("[ActionRecorder] Unknown platform");
                    break;
            }
        }

        private void Update()
        {
            _actionListener.Tick();
        }

        /// <summary>
        /// The list only grows; nothing here removes entries.
        /// </summary>
        private void AddAction(UserAction action) => _actionList.Add(action);
    }

    internal class DeviceActionListener : IActionListener
    {
        private readonly Action<UserAction> _actionWriter;

        public DeviceActionListener(Action<UserAction> actionWriter) => _actionWriter = actionWriter;

        public void Tick()
        {
            // Only the first touch is read; other fingers, and touch phases other than Began and
            // Ended, produce no action.
            if (Input.touchCount <= 0) return;

            var touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                _actionWriter(new UserAction
                {
                    Type = UserActionType.Down,
                    Time = DateTime.UtcNow,
                    x = touch.position.x,
                    y = touch.position.y
                });
            }

            if (touch.phase == TouchPhase.Ended)
            {
                _actionWriter(new UserAction
                {
                    Type = UserActionType.Up,
                    Time = DateTime.UtcNow,
                    x = touch.position.x,
                    y = touch.position.y
                });
            }
        }
    }

    internal class PcActionListener : IActionListener
    {
         private readonly Action<UserAction> _actionWriter;

        public PcActionListener(Action<UserAction> actionWriter) => _actionWriter = actionWriter;

        public void Tick()
        {
            // Both checks run in the same frame, so a click pressed and released within one frame
            // records Down and then Up.
            if (Input.GetMouseButtonDown(0))
            {
                _actionWriter(new UserAction
                {
                    Type = UserActionType.Down,
                    Time = DateTime.UtcNow,
                    x = Input.mousePosition.x,
                    y = Input.mousePosition.y
                });
            }
            if (Input.GetMouseButtonUp(0))
            {
                _actionWriter(new UserAction
                {
                    Type = UserActionType.Up,
                    Time = DateTime.UtcNow, 
                    x = Input.mousePosition.x,
                    y = Input.mousePosition.y
                });
            }
        }
    }

    internal class UserAction
    {
        public UserActionType Type;
        public float x;
        public float y;
        /// <summary>
        /// Set from DateTime.UtcNow at the moment Tick polls, so a Down and an Up seen in the same
        /// frame get nearly identical times.
        /// </summary>
        public DateTime Time;

        public override string ToString() => "UserAction: " + Type + " x=" + x + " y=" + y + " Time=" + Time.TotalSeconds();
    }
}
