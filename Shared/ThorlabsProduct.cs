using System;
using System.Configuration;
using System.IO;

namespace Thorlabs.FW102C.Shared
{
    /// <summary>
    /// What the product knows of itself: its name, its folders, the connected serial number and the
    /// per-user settings.
    /// </summary>
    public static class ThorlabsProduct
    {
        private static readonly Lazy<Configuration> LazyPersonalizationConfig = new Lazy<Configuration>(OpenPersonalizationConfig);

        /// <summary>
        /// The product's name is the one its namespaces carry.
        /// </summary>
        public static string ProductName
        {
            get { return typeof(ThorlabsProduct).Namespace.Split('.')[1]; }
        }

        public static string SerialNo { get; set; }
        public static string WorkDirectory { get; set; }
        public static string InstallDirectory { get; set; }

        /// <summary>
        /// Per-user settings, kept in Personalization.config in the product's folder under the
        /// user's application data; the file is created on the first save.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get { return LazyPersonalizationConfig.Value; }
        }

        /// <summary>
        /// The product's folder under the user's application data, created when missing.
        /// </summary>
        internal static string PersonalizationDirectory
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thorlabs", ProductName);
                return Directory.CreateDirectory(path).FullName;
            }
        }

        private static Configuration OpenPersonalizationConfig()
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(PersonalizationDirectory, "Personalization.config") };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }
    }
}
