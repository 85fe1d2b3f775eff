/*
 * DTO describing the client device, with a nested DeviceToken plus model, OS, type, identifier and
 * IP strings.
 */
using System;

namespace Assets.Platform.WebApi.DTO
{
    public class DeviceInfo
    {
        public DeviceInfo() { }

        public DeviceToken DeviceToken { get; set; }

        public string DeviceModel { get; set; }

        public string OperatingSystem { get; set; }

        public string DeviceType { get; set; }

        public string DeviceIdentifier { get; set; }

        public string IPAddress { get; set; }
    }
}
