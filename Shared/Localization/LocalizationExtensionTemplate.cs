/*
 * Lets XAML show the localized text for an enum key. ProvideValue returns a one-way binding to
 * this object's Value, and Value asks the service for the text of Kind. When the service raises
 * LanguageChanged, the extension raises PropertyChanged for Value, so the binding reads the text
 * again in the new language.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Markup extension that shows the text for Kind and follows a language change.
    /// </summary>
    public abstract class LocalizationExtensionTemplate<T> : MarkupExtension, INotifyPropertyChanged where T : struct, Enum
    {
        private readonly LocalizationServiceTemplate<T> _service;

        protected LocalizationExtensionTemplate(LocalizationServiceTemplate<T> service)
        {
            _service = service;
            // The weak subscription keeps the service from holding this extension alive; a plain
            // += would tie every extension's lifetime to the service's.
            WeakEventManager<LocalizationServiceTemplate<T>, EventArgs>.AddHandler(service, nameof(service.LanguageChanged), OnLanguageChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Kind { get; set; }

        /// <summary>
        /// The text for Kind in the current language.
        /// </summary>
        public string Value
        {
            get { return _service.GetLocalizationString(Kind); }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding(nameof(Value)) { Source = this, Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }
    }
}
