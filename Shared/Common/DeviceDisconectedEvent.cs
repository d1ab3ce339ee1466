using Prism.Events;

namespace Thorlabs.FW102C.Shared.Common
{
    /// <summary>
    /// Tells the stand-alone application that a device was disconnected.
    /// </summary>
    public class DeviceDisconectedEvent : PubSubEvent<DeviceDisconnectedEventArgs>
    {
    }

    public class DeviceDisconnectedEventArgs
    {
        public DeviceDisconnectedEventArgs(string serialNo, bool isDropped)
        {
            SerialNo = serialNo;
            IsDropped = isDropped;
        }

        public string SerialNo { get; private set; }

        /// <summary>
        /// True when the device stopped answering, false when it could not be initialized.
        /// </summary>
        public bool IsDropped { get; private set; }
    }
}
