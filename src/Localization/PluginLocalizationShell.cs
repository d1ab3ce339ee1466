/*
 * Stores the given service in the inherited static service field; each call replaces the previous
 * one.
 */
using Thorlabs.FW102C.Shared.Localization;

namespace Thorlabs.FW102C.Plugin.Localization
{
    public class PluginLocalizationShell: LocalizationClassTemplate<PluginLocalziationKey>
    {
        public static void ResiterService(ILocalizationService _service)
        {
            service = _service;
        }
    }
}
