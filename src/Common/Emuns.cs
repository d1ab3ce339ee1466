/*
 * Five option sets for the filter plugin; in each enum the first member has value zero, which
 * makes it that enum's default.
 */
using Thorlabs.FW102C.Plugin.Localization;

namespace Thorlabs.FW102C.Plugin.Common
{
    public enum FilterSensorMode
    {
        TurnOff,
        TurnOn
    }

    public enum FilterTriggerMode
    {
        Input,
        Output
    }

    public enum FilterSpeedMode
    {
        SlowSpeed,
        HighSpeed
    }

    public enum RunMode
    {
        Infinite,
        Iteration
    }

    /// <summary>
    /// Values run Normal 0, Warning 1, Error 2.
    /// </summary>
    public enum SoftwareStatus
    {
        Normal,
        Warning,
        Error
    }
}
