/*
 * Reports device orientation, with an event raised on change, and the root rectangle used for
 * layout.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Core
{
    public interface IUnityInputContext : IContextComponent
    {
        event Action<DeviceOrientation> OnDeviceOrientationChanged;
        DeviceOrientation DeviceOrientation { get; }
        Rect RootRect { get; }
    }
}
