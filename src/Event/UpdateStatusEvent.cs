using Prism.Events;
using Thorlabs.FW102C.Plugin.Common;

namespace Thorlabs.FW102C.Plugin.Event
{
    /// <summary>
    /// 更新软件状态事件
    /// </summary>
    public class UpdateStatusEvent : PubSubEvent<UpdateStatusEventArgs>
    {
    }

    /// <summary>
    /// 更新软件状态事件参数
    /// </summary>
    public class UpdateStatusEventArgs
    {
        /// <summary>
        /// 实例化软件状态事件参数
        /// </summary>
        /// <param name="status">状态</param>
        /// <param name="message">消息</param>
        public UpdateStatusEventArgs(SoftwareStatus status = SoftwareStatus.Normal, string message = "")
        {
            // Defaults give a Normal status with an empty message, so a bare new
            // UpdateStatusEventArgs() reports no problem. Private setters keep subscribers from
            // changing the payload that others receive.
            Status = status;
            Message = message;
        }

        /// <summary>
        /// 软件状态
        /// </summary>
        public SoftwareStatus Status { get; private set; }

        /// <summary>
        /// 软件消息
        /// </summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// 断开设备事件
    /// </summary>
    public class DisconnectDeviceEvent : PubSubEvent<string>
    { }
}
