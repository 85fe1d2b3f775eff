/*
 * Input context that always reports portrait orientation and exposes the rect of its own
 * RectTransform; Init needs no setup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core
{
    public class DefaultInputContext : MonoBehaviour, IUnityInputContext
    {
        public DeviceOrientation DeviceOrientation { get { return DeviceOrientation.Portrait; } }

        public event Action<DeviceOrientation> OnDeviceOrientationChanged;

        private DeviceOrientation oldDeviceOrientation;
        public Rect RootRect { get { var root = GetComponent<RectTransform>(); return root.rect; } }

        /// <summary>
        /// oldDeviceOrientation starts at the enum default, so the first Update raises the change
        /// event once with Portrait and it never fires again.
        /// </summary>
        private void Update()
        {
            if (DeviceOrientation != oldDeviceOrientation)
            {
                oldDeviceOrientation = DeviceOrientation;
                if (OnDeviceOrientationChanged != null)
                {
                    OnDeviceOrientationChanged(oldDeviceOrientation);
                }
            }
        }


        public void Init(ICoreProvider core)
        {
        }
    }
}
