/*
 * Three OptionBase strategies, each tying one device setting (speed, trigger or sensor) to its
 * enum. Each reads the current value from FW102CDataService as that enum, lists the enum's values
 * as choices, and writes a chosen value back through the service.
 */
using System;
using System.Collections.Generic;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Model.Abstract;

namespace Thorlabs.FW102C.Plugin.Model
{
    public class FW102CSpeedOption : OptionBase
    {
        public override Enum GetOptionValue(FW102CDataService service)
        {
            return (FilterSpeedMode)service.GetSpeedMode();
        }
        /// <summary>
        /// Enum.GetValues returns the values sorted by their numeric value, so choices appear in
        /// ascending order.
        /// </summary>
        public override IEnumerable<Enum> GetSource()
        {
            var values = Enum.GetValues(typeof(FilterSpeedMode));
            foreach (var v in values)
                yield return (Enum)v;
        }
        public override void SetOptionValue(FW102CDataService service, Enum value)
        {
            service.SetSpeedMode((FilterSpeedMode)value);
        }
    }
    public class FW102CTriggerOption : OptionBase
    {
        public override Enum GetOptionValue(FW102CDataService service)
        {
            return (FilterTriggerMode)service.GetTriggerMode();
        }
        public override IEnumerable<Enum> GetSource()
        {
            var values = Enum.GetValues(typeof(FilterTriggerMode));
            foreach (var v in values)
                yield return (Enum)v;
        }
        public override void SetOptionValue(FW102CDataService service, Enum value)
        {
            service.SetTriggerMode((FilterTriggerMode)value);
        }
    }
    public class FW102CSensorOption : OptionBase
    {
        public override Enum GetOptionValue(FW102CDataService service)
        {
            return (FilterSensorMode)service.GetSensorMode();
        }
        public override IEnumerable<Enum> GetSource()
        {
            var values = Enum.GetValues(typeof(FilterSensorMode));
            // GetValues returns a new array on each call, so reversing it only affects this
            // listing; sensor choices appear in descending numeric order.
            Array.Reverse(values);
            foreach (var v in values)
                yield return (Enum)v;
        }
        public override void SetOptionValue(FW102CDataService service, Enum value)
        {
            service.SetSensorMode((FilterSensorMode)value);
        }
    }
}
