/*
 * Input context that reports a fixed orientation set in the inspector. It applies that value on
 * the first Update rather than at creation, so listeners attached before the first frame still
 * receive it.
 */
using System;
using UnityEngine;

namespace Core
{
    public class DummyInputContext : MonoBehaviour, IUnityInputContext, IContextComponent
    {
        public DeviceOrientation startOrientation;
        private DeviceOrientation oldDeviceOrientation = DeviceOrientation.LandscapeLeft;
        private bool firstUpdate = true;

        public event Action<DeviceOrientation> OnDeviceOrientationChanged;
        
        public DeviceOrientation DeviceOrientation
        {
            // Returns LandscapeLeft until the first Update; the setter raises the event on every
            // set, even with an unchanged value.
            get => oldDeviceOrientation;
            set
            {
                oldDeviceOrientation = value;
                OnDeviceOrientationChanged?.Invoke(value);
            }
        }

        public void Init(ICoreProvider Core)
        {
        }

        private void Update()
        {
            if (firstUpdate)
            {
                DeviceOrientation = startOrientation;
                firstUpdate = false;
            }
        }

        public Rect RootRect { get; set; }
    }
}
