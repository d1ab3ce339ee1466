// Stand-in for the host program's plugin-interfaces assembly (namespace Thorlabs.PluginInterfaces),
// which cannot be had here: the types the filter-wheel plugin derives from, implements or fills,
// written from its calls.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// The class the host loads first: lists the devices and creates a plugin.
    /// </summary>
    public abstract class PluginEntry
    {
        public abstract DevicePlugin CreatePlugin();

        /// <summary>
        /// Fills devices with the attached devices; returns 0 on success.
        /// </summary>
        public abstract int GetAvailableDevices(out string devices);
    }

    /// <summary>
    /// One plugin per device: its controller, its SDK and its views.
    /// </summary>
    public abstract class DevicePlugin : IDisposable
    {
        public abstract void Dispose();
        public abstract PluginControler GetControler();
        public abstract DeviceSDK GetDeviceSDK();
        public abstract IPluginUI GetPluginUI();
    }

    /// <summary>
    /// Connects the device and tells the host when it drops.
    /// </summary>
    public abstract class PluginControler
    {
        /// <summary>
        /// Raised with the serial number of a device that dropped.
        /// </summary>
        public event EventHandler<string> DeviceDroppedEvent;

        public abstract void Connect(string id);
        public abstract void Disconnect();
        public abstract bool IsConnected();
        public abstract void SetLocalization(string lanId);

        public void DeviceDropped(string serialNo)
        {
            DeviceDroppedEvent?.Invoke(this, serialNo);
        }
    }

    /// <summary>
    /// Named actions the host can call on the device.
    /// </summary>
    public abstract class DeviceSDK
    {
        /// <summary>
        /// A JSON list of DeviceAction.
        /// </summary>
        public abstract string GetActions();
        public abstract void InvokeQueryAction(string actionName, out double returnValue);
        public abstract void InvokeQueryAction(string actionName, out string returnValue);
        public abstract void InvokeNonQueryAction(string actionName, double paramValue);
        public abstract void InvokeNonQueryAction(string actionName, string strParams);
    }

    public interface IPluginUI
    {
        FrameworkElement GetMainView();
        FrameworkElement GetTopView();
    }

    /// <summary>
    /// Marks a method that GetActions lists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        public string Unit { get; set; }
    }

    /// <summary>
    /// Describes a parameter of an exported action; a non-empty MaxEx asks for Max from the device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string MaxEx { get; set; }
        public string Unit { get; set; }
    }

    public enum BaseType
    {
        Void,
        Int,
        Double,
        String,
        Enum
    }

    public class DeviceAction
    {
        public string Name { get; set; }
        public BaseType ReturnType { get; set; }
        public string Unit { get; set; }
        public List<ActionParameter> Parameters { get; set; }
    }

    public class ActionParameter
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public string Unit { get; set; }
        public BaseType ParamType { get; set; }

        /// <summary>
        /// Name and value pairs joined by commas, for enum parameters.
        /// </summary>
        public string EnumDefinition { get; set; }
    }
}
