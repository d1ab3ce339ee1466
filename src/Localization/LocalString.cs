/*
 * Ties the plugin key type to the shared localization extension template and always backs it with
 * the single PluginLocalizationService instance; the keyed constructor also presets Kind.
 */
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Shared.Localization;

namespace Thorlabs.FW102C.Plugin.Localization
{
    public class LocalString : LocalizationExtensionTemplate<PluginLocalziationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance())
        {

        }

        public LocalString(PluginLocalziationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            this.Kind = kind;
        }
    }
}
