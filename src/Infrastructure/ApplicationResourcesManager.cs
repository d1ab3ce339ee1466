/*
 * Rebuilds the application's merged resource dictionaries for a chosen Telerik theme. The static
 * constructor fills two fixed name lists once. LoadResourceDictionaries then clears
 * Application.Current's merged dictionaries and adds, in this order: the theme palette dictionary,
 * the Telerik font resources, one theme XAML for each entry in XamlFiles, and up to two plugin
 * style files whose names are built from the theme name. WPF resource lookup prefers later merged
 * dictionaries when keys collide, so the plugin styles added last override the theme defaults.
 * Application.Current is dereferenced directly, so a running WPF Application must exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace Thorlabs.FW102C.Plugin.Infrastructure
{
    public static class ApplicationResourcesManager
    {
        /// <summary>
        /// Whitelist of plugin style file names. A theme-derived file name is merged only if it
        /// appears here.
        /// </summary>
        private static readonly IEnumerable<string> CustomStyles;
        private static readonly string StylesFolderName;
        /// <summary>
        /// Telerik theme files loaded for every theme, resolved inside the theme's own assembly.
        /// </summary>
        private static readonly IEnumerable<string> XamlFiles;

        static ApplicationResourcesManager()
        {
            StylesFolderName = "Styles";
            XamlFiles = GetXamlFilesList();
            CustomStyles = GetCustomStylesList();
        }

        private static IEnumerable<string> GetCustomStylesList()
        {
            return new List<string>()
            {
                "MaterialStyles.xaml",
                "ThorlabsMaterialStyles.xaml",
                "FluentStyles.xaml",
                "ThorlabsFluentStyles.xaml",
            };
        }

        private static IEnumerable<string> GetXamlFilesList()
        {
            return new List<string>()
            {
                 "System.Windows.xaml",
                "Telerik.Windows.Controls.xaml",
                "Telerik.Windows.Controls.Input.xaml",
                 "Telerik.Windows.Controls.Navigation.xaml",
                "Telerik.Windows.Controls.RibbonView.xaml",
                "Telerik.Windows.Controls.GridView.xaml",
                "Telerik.Windows.Controls.FileDialogs.xaml",
                "Telerik.Windows.Controls.DataVisualization.xaml"
            };
        }

        /// <summary>
        /// For ThemeType.Fluent the Fluent palette is used. Any other value, including unknown
        /// ones, gets the Material palette, but themeName still comes from the actual enum name. As
        /// a result, the theme assembly URIs always follow the passed value.
        /// </summary>
        public static void LoadResourceDictionaries(ThemeType type)
        {
            // Clearing first means that repeated calls replace the previous theme instead of
            // stacking a second set of dictionaries.
            Application.Current.Resources.MergedDictionaries.Clear();
            switch (type)
            {
                case ThemeType.Fluent:
                    Application.Current.Resources.MergedDictionaries.Add(new FluentResourceDictionary());
                    break;
                case ThemeType.Material:
                default:
                    Application.Current.Resources.MergedDictionaries.Add(new MaterialResourceDictionary());
                    break;
            }

            ResourceDictionary fonts = new ResourceDictionary()
            {
                Source = new
                Uri("/Telerik.Windows.Controls;component/Themes/FontResources.xaml",
                UriKind.RelativeOrAbsolute)
            };
            Application.Current.Resources.MergedDictionaries.Add(fonts);

            // The enum member name drives the theme assembly name, so renaming a ThemeType member
            // changes every URI built below.
            var themeName = type.ToString();

            foreach (string str in XamlFiles)
            {
                // Example for Material:
                // "/Telerik.Windows.Themes.Material;component/Themes/Telerik.Windows.Controls.xaml".
                string sourcePatch = $"/Telerik.Windows.Themes.{themeName};component/Themes/" + str;
                ResourceDictionary resource = new ResourceDictionary() { Source = new Uri(sourcePatch, UriKind.RelativeOrAbsolute) };
                Application.Current.Resources.MergedDictionaries.Add(resource);
            }

            string applicationName = "Thorlabs.FW102C.Plugin";
            string mergedResourceFileName = themeName + "Styles.xaml";
            // For Material this checks "MaterialStyles.xaml", which is listed and is therefore
            // loaded from the plugin's Styles folder. A theme name with no listed file adds
            // nothing here.
            if (CustomStyles.Contains(mergedResourceFileName))
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri($"/{applicationName};component/{StylesFolderName}/" + mergedResourceFileName, UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
            }

            // The Thorlabs-prefixed file is added after the plain one, so its keys win where both
            // define the same key.
            mergedResourceFileName = "Thorlabs" + themeName + "Styles.xaml";
            if (CustomStyles.Contains(mergedResourceFileName))
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri($"/{applicationName};component/{StylesFolderName}/" + mergedResourceFileName, UriKind.RelativeOrAbsolute);
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
            }
        }

    }
}
