/*
 * Lists device form factors; Default is zero, so an unset value reads as Default.
 */
#pragma warning disable 1591

using Assets.Platform.WebApi;

namespace Assets.Platform.WebApi
{
    // ReSharper disable InconsistentNaming
    public enum DeviceType
    {
        Default = 0,
        Phone = 1,
        Tablet = 2,
        
    }
#pragma warning restore 1591
}
