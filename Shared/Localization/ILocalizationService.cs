using System;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Gives the texts of one set of keys in the current UI language.
    /// </summary>
    public interface ILocalizationService
    {
        /// <summary>
        /// The text for a key of the service's own key enum.
        /// </summary>
        string GetLocalizationString(Enum key);

        /// <summary>
        /// Called by LocalizationManager once it has set the new language.
        /// </summary>
        void OnLanguageChanged();
    }
}
