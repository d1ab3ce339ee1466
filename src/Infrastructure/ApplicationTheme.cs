using System.Windows;
using System.Windows.Media;

namespace Thorlabs.FW102C.Plugin.Infrastructure
{
    /// <summary>
    /// Puts the theme's font and colours into the application's own resources, which the theme
    /// load leaves in place; the views read them as dynamic resources.
    /// </summary>
    public static class ApplicationTheme
    {
        public static void SetFontAndColor(ThemeType type, ThemeColor color)
        {
            var resources = Application.Current.Resources;
            resources["ThemeFontFamily"] = new FontFamily(type == ThemeType.Fluent ? "Segoe UI Variable, Segoe UI" : "Roboto, Segoe UI");
            resources["ThemeFontSize"] = 13.0;
            bool isDark = color == ThemeColor.Dark;
            resources["ThemeBackgroundBrush"] = new SolidColorBrush(isDark ? Color.FromRgb(0x30, 0x30, 0x30) : Colors.White);
            resources["ThemeForegroundBrush"] = new SolidColorBrush(isDark ? Colors.White : Color.FromRgb(0x21, 0x21, 0x21));
        }
    }
}
