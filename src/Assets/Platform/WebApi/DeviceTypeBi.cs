/*
 * Lists device platforms from Android at zero to UnityEditor at five, separating phones from
 * tablets.
 */
using Assets.Platform.WebApi;

namespace Assets.Platform.WebApi
{
    // ReSharper disable InconsistentNaming
    public enum DeviceTypeBi
    {
        Android = 0,
        AndroidTablet = 1,
        iPad = 2,
        iPhone = 3,
        Web = 4,
        UnityEditor = 5
    }
}
