/*
 * Prepares the plugin's dependency container and directories for two hosting modes. Standalone
 * takes the IUnityContainer already registered with ServiceLocator, so the locator must be set up
 * beforehand. Plugin mode first runs its own Prism Unity bootstrapper, which configures the
 * locator, then adjusts the ribbon. Both modes register the plugin's localization listener. The
 * container is kept in a static field, and the last call replaces it.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Thorlabs.FW102C.Shared;
using Thorlabs.FW102C.Shared.Common;
using Thorlabs.FW102C.Shared.Helper;
using Thorlabs.FW102C.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.FW102C.Plugin.Plugin
{
    public class PluginExtension
    {
        private static IUnityContainer unityContainer;
        public static IUnityContainer GetUnityContainer(bool isStandAlone)
        {
            if (isStandAlone)
            {
                unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();
            }
            else
            {
                PluginBootstrapper bootstrapper = new PluginBootstrapper();
                // Running the bootstrapper creates the container and sets ServiceLocator.Current,
                // which the next line reads.
                bootstrapper.Run();
                unityContainer = ServiceLocator.Current.GetInstance<IUnityContainer>();

                // Configure the Ribbon appearance and hide the show/hide menu button
                AppearanceConfiguration.SetRibbonAppearance(true);
                AppearanceConfiguration.SetShowHideMenu(false);
            }

            // Init the plugin localization.
            LocalizationManager.GetInstance().AddListener(Localization.PluginLocalizationService.GetInstance());
            return unityContainer;
        }
        public static void SetWorkDirectory(bool isStandAlone)
        {
            // The work directory is the process's current directory in both modes.
            ThorlabsProduct.WorkDirectory = Environment.CurrentDirectory;
            if (isStandAlone)
            {
                // The application folder
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
            else
            {
                // Registry32 reads the 32-bit registry view, which on 64-bit Windows is the
                // redirected WOW6432Node branch.
                var localMachinekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var prameterKey = localMachinekey.OpenSubKey($@"Software\Thorlabs\{ThorlabsProduct.ProductName}");
                if (prameterKey != null)
                {
                    // A missing value converts to an empty string, which fails Directory.Exists,
                    // so InstallDirectory is only set when AppPath names an existing folder.
                    var rootDir = Convert.ToString(prameterKey.GetValue("AppPath"));
                    if (Directory.Exists(rootDir))
                    {
                        ThorlabsProduct.InstallDirectory = rootDir;
                    }
                }
                prameterKey?.Dispose();
                localMachinekey.Dispose();
            }
        }
    }
}
