using System;
using System.Globalization;
using System.Windows.Data;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Converter that turns a key held in data into its text, through the registered service.
    /// </summary>
    public class LocalizationClassTemplate<T> : IValueConverter where T : struct, Enum
    {
        protected static ILocalizationService service;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T key ? service.GetLocalizationString(key) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
