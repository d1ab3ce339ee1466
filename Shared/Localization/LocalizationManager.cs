using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Holds the UI language and tells each listening service when it changes.
    /// </summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager Instance = new LocalizationManager();
        private readonly List<ILocalizationService> _listeners = new List<ILocalizationService>();

        private LocalizationManager()
        {
        }

        public static LocalizationManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// The name of the current UI culture, such as "en-US".
        /// </summary>
        public string CurrentLanguage
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public void AddListener(ILocalizationService service)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(service))
                {
                    _listeners.Add(service);
                }
            }
        }

        /// <summary>
        /// Sets the UI culture of this thread and of threads started later, then tells each
        /// listener.
        /// </summary>
        public void SetLanguage(string lanId)
        {
            var culture = CultureInfo.GetCultureInfo(lanId);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            ILocalizationService[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                listener.OnLanguageChanged();
            }
        }
    }
}
