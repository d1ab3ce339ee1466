using System;
using System.Globalization;
using System.Resources;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Reads the text for a key, by the key's member name, from the deriving assembly's
    /// Properties/Resources in the current UI language; the neutral text is the fallback.
    /// </summary>
    public abstract class LocalizationServiceTemplate<T> : ILocalizationService where T : struct, Enum
    {
        private readonly ResourceManager _resourceManager;

        protected LocalizationServiceTemplate()
        {
            var assembly = GetType().Assembly;
            _resourceManager = new ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly);
        }

        /// <summary>
        /// Raised after the UI language has changed, so texts already shown can be read again.
        /// </summary>
        public event EventHandler LanguageChanged;

        public string GetLocalizationString(T key)
        {
            return _resourceManager.GetString(key.ToString(), CultureInfo.CurrentUICulture);
        }

        string ILocalizationService.GetLocalizationString(Enum key)
        {
            return GetLocalizationString((T)(object)key);
        }

        public void OnLanguageChanged()
        {
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
