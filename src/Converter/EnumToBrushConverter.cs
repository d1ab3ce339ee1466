/*
 * WPF one-way converter that turns a bound enum value into a status brush. SoftwareStatus.Warning
 * gives orange and SoftwareStatus.Error gives red. Every other enum value, of any enum type, gives
 * the default green, and a non-enum value gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Thorlabs.FW102C.Plugin.Common;

namespace Thorlabs.FW102C.Plugin.Converter
{
    public class EnumToBrushConverter : IValueConverter
    {

        #region IValueConverter接口方法
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value would throw here, because GetType is called before any check.
            if (value.GetType().IsEnum)
            {
                var brushConverter = new BrushConverter();
                // A new brush is built on every call. This default is returned for other
                // SoftwareStatus members and for any other enum type.
                SolidColorBrush brush = (SolidColorBrush)brushConverter.ConvertFrom("#FF009900");
                switch (value)
                {
                    // Only SoftwareStatus.Warning and SoftwareStatus.Error replace the default
                    // brush.
                    case SoftwareStatus s:
                        switch (s)
                        {
                            case SoftwareStatus.Warning:
                                brush = (SolidColorBrush)brushConverter.ConvertFrom("#FFFFA500");
                                break;
                            case SoftwareStatus.Error:
                                brush = (SolidColorBrush)brushConverter.ConvertFrom("#FFE31B23");
                                break;
                        }

                        break;
                }
                return brush;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported.
            throw new NotSupportedException();
        }
        #endregion
    }
}
