/*
 * Names every localized text the plugin shows, such as messages, labels, buttons and tooltips; the
 * attribute makes TypeDescriptor return PluginLocalizationShell as the converter for these keys.
 */
using System.ComponentModel;

namespace Thorlabs.FW102C.Plugin.Localization
{
    [TypeConverter(typeof(PluginLocalizationShell))]
    public enum PluginLocalziationKey
    {
        /// <summary>
        /// Empty is value zero, so an unset or default key is Empty rather than a real text.
        /// </summary>
        Empty,

        /// <summary>
        /// Values follow declaration order (Save 1, Load 2), so inserting a key renumbers every key
        /// after it.
        /// </summary>
        Save,
        Load,
        SettingRibbonButton,
        SaveProfileSucceeded,
        SaveProfileFailed,
        LoadProfileSucceeded,
        LoadProfileFailed,
        DeviceNotMatch,
        DeviceStatusNormal,
        DeviceStatusWarning,
        DeviceStatusError,
        Cancel,
        OK,
        ConnectFailed,

        Previous,
        Next,
        Add,
        Remove,
        Clear,
        Play,
        Stop,
        Infinite,
        Iteration,
        SpeedMode,
        SlowSpeed,
        HighSpeed,
        TriggerMode,
        Input,
        InputToolTip,
        Output,
        OutputToolTip,
        SensorMode,
        TurnOn,
        TurnOnToolTip,
        TurnOff,
        TurnOffToolTip,
        FilterName,
        FilterConfig,
        Position,
        SaveSettings,
        SaveSettingsSuccessed,
        SaveSettingsFailed,

        Step,
        Delay,

        ImportFailed,
        ImportSucceeded,
        ExportFailed,
        ExportSucceeded,

        Import,
        Export,
        ApplyToAll,
        ConnectLost,

        MoveFilter,
        Failed,
        InitDevice

    }



}
