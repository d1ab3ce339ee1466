using System;
using System.ComponentModel;
using System.Globalization;

namespace Thorlabs.FW102C.Shared.Localization
{
    /// <summary>
    /// Type converter of a key enum that turns a key held in data into its text through the
    /// registered service, so a view bound to such a key shows the text; names still parse back
    /// into keys.
    /// </summary>
    public class LocalizationClassTemplate<T> : EnumConverter where T : struct, Enum
    {
        protected static ILocalizationService service;

        public LocalizationClassTemplate() : base(typeof(T))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T key && service != null)
            {
                return service.GetLocalizationString(key);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
