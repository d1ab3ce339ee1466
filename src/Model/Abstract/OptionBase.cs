/*
 * Contract for one device setting offered as a choice: read its current enum value through the
 * data service, write a new value, and list the allowed values.
 */
using System;
using System.Collections.Generic;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Model.Base;

namespace Thorlabs.FW102C.Plugin.Model.Abstract
{
    public abstract class OptionBase
    {
        public abstract Enum GetOptionValue(FW102CDataService service);
        public abstract void SetOptionValue(FW102CDataService service, Enum value);
        public abstract IEnumerable<Enum> GetSource();
    }
}
