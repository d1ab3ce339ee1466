/*
 * Pairs one enum option value with the localization keys used for its label and its tooltip.
 */
using System;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Localization;

namespace Thorlabs.FW102C.Plugin.Model.Base
{
    public class FW102COptionMode
    {
        public FW102COptionMode(Enum value)
        {
            Value = value;
            var content = PluginLocalziationKey.Empty;
            // ContentKey stays at its default when no key matches the value.
            if (Untils.GetLocalziationKey(value, ref content))
            {
                ContentKey = content;
            }
            // Looks for a key named after the enum member plus "ToolTip", e.g. a member B yields
            // "BToolTip". If there is none, the tooltip reuses the content key.
            if (Untils.GetLocalziationKey(Enum.GetName(value.GetType(), value) + "ToolTip", ref content))
            {
                ToolTipKey = content;
            }
            else
            {
                ToolTipKey = ContentKey;
            }
        }

        public PluginLocalziationKey ContentKey { get; set; }
        public PluginLocalziationKey ToolTipKey { get; set; }
        public Enum Value { get; set; }
    }
}
