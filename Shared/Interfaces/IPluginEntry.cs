using System;

namespace Thorlabs.FW102C.Shared.Interfaces
{
    /// <summary>
    /// How the stand-alone application lists the attached devices.
    /// </summary>
    public interface IPluginEntry
    {
        DeviceInfo[] GetAvailableDevices();
    }

    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Product { get; set; }
        public string Manufactory { get; set; }
        public string Port { get; set; }

        /// <summary>
        /// Creates the stand-alone plugin for this device.
        /// </summary>
        public Func<object> CreatePlugin { get; set; }
    }
}
