/*
 * Connects an FW102C filter wheel to a host plugin framework, either inside the host or as a
 * stand-alone window. FW102CPluginEntry asks FW102CCommandProvider for the attached devices,
 * parses the reply into DeviceInfo records, and builds FW102CPlugin instances. Each FW102CPlugin
 * sets up the working directory and Unity container, registers one FW102CDataService, and then
 * creates the UI, controller and, in host mode only, the SDK. The controller finds
 * MainContentViewModel through the main view's DataContext and forwards connect, disconnect and
 * status calls to it, while FW102CPluginUI creates its views on first request and then keeps them.
 */
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Thorlabs.FW102C.Plugin.Infrastructure;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.ViewModel;
using Thorlabs.FW102C.Shared;
using Thorlabs.FW102C.Shared.Common;
using Thorlabs.FW102C.Shared.Interfaces;
using Thorlabs.FW102C.Shared.Localization;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.FW102C.Plugin.Plugin
{
    public class FW102CPluginEntry : PluginEntry, IPluginEntry
    {
        /// <summary>
        /// Fixed size of the buffer FW102CCommandProvider.List writes into, and the number of bytes
        /// decoded from it.
        /// </summary>
        private const int maxBufferSize = 10240;

        public override DevicePlugin CreatePlugin()
        {
            return new FW102CPlugin(false);
        }

        public DevicePlugin CreatePluginStandlone()
        {
            return new FW102CPlugin(true);
        }

        /// <summary>
        /// Flattens the device list to "serial;port" pairs joined by commas, for example
        /// "A;COM3,B;COM4", and returns 0 in every case.
        /// </summary>
        public override int GetAvailableDevices(out string devices)
        {
            DeviceInfo[] di = GetAvailableDevices();
            devices = String.Join(",", di.Select(d => d.SerialNumber + ";" + d.Port));
            return 0;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            List<DeviceInfo> result = new List<DeviceInfo>();
            // The buffer starts zeroed, so any bytes List does not fill stay NUL and are removed
            // by the trimming below.
            byte[] bufferCollection = new byte[maxBufferSize];

            FW102CCommandProvider.List(bufferCollection, maxBufferSize);
            // Trailing NULs are trimmed before splitting, and entries that still start with a NUL
            // are dropped, so only the text List wrote is parsed.
            List<string> deviceCollection = Encoding.UTF8.GetString(bufferCollection, 0, maxBufferSize)
                        .TrimEnd('\0')
                        .Split(',')
                        .Where(entry => !entry.StartsWith("\0", StringComparison.Ordinal))
                        .ToList();
            
            // Entries come in pairs: a serial number, then a descriptor. With fewer than two
            // entries there is no complete pair, and an empty array is returned.
            if (deviceCollection.Count > 1)
            {
                // Stepping by two up to Count - 1 ignores a trailing unpaired entry; with three
                // entries only the pair at indexes 0 and 1 is read.
                for (int i = 0; i < deviceCollection.Count - 1; i += 2)
                {
                    // The descriptor is split on '&'. Fields 2, 3 and 4 give product, manufacturer
                    // and port, so "x&y&P&M&COM3" yields product P, manufacturer M and port COM3.
                    string[] nameCollection = deviceCollection[i + 1].Split('&');
                    result.Add(new DeviceInfo
                    {
                        SerialNumber = deviceCollection[i],
                        Product = nameCollection[2],
                        Manufactory = nameCollection[3],
                        Port = nameCollection[4],
                        CreatePlugin = CreatePluginStandlone
                    });
                }
            }
            return result.ToArray();
        }
    }

    public class FW102CPlugin : DevicePlugin
    {
        /// <summary>
        /// This functions controls loading resources following Prism mode or stand-alone mode
        /// </summary>
        /// <param name="isStandAlone"></param>
        public FW102CPlugin(bool isStandAlone)
        {         
            IsStandAlone = isStandAlone;

            // The working directory and container are set up first, because the registration and
            // objects created below depend on the container that matches the mode.
            PluginExtension.SetWorkDirectory(isStandAlone);
            IUnityContainer container = PluginExtension.GetUnityContainer(isStandAlone);

            FW102CDataService dataService = new FW102CDataService();
            // Registered before the controller is built, so a MainContentViewModel constructed
            // afterwards resolves this same instance through ServiceLocator.
            container.RegisterInstance(dataService);

            ui = new FW102CPluginUI(isStandAlone);
            controller = new FW102CPluginController(ui);
            // An SDK exists only in host mode; in stand-alone mode GetDeviceSDK returns null.
            if(!isStandAlone)
            {
                sdk = new FW102CSDK(dataService);
            }         
        }
        /// <summary>
        /// Static and shared by all instances, so the most recently constructed plugin decides the
        /// mode that MainContentViewModel checks before reporting a dropped device.
        /// </summary>
        public static bool IsStandAlone = true;

        public override void Dispose()
        {
        }

        public override PluginControler GetControler()
        {
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            return ui;
        }

        private FW102CPluginController controller;

        private FW102CPluginUI ui;

        private FW102CSDK sdk;
    }

    public class FW102CPluginController : PluginControler
    {
        private PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public FW102CPluginController(FW102CPluginUI ui)
        {
            localizationManager = LocalizationManager.GetInstance();

            // Calling GetMainView here creates the main view. The view model is linked back to
            // this controller so that it can report dropped devices.
            mainViewModel = ui.GetMainView().DataContext as MainContentViewModel;
            if(mainViewModel != null)
            {
                mainViewModel.Controller = this;
            }

        }
        public override void Connect(string id)
        {
            // A negative result from the view model becomes an InvalidOperationException with a
            // localized message, and the serial number is stored only after the open succeeds.
            var result = mainViewModel.Connect(id);
            if (result < 0)
            {
                throw new InvalidOperationException(localizationService.GetLocalizationString(PluginLocalziationKey.ConnectFailed));
            }
            ThorlabsProduct.SerialNo = id;
        }

        public override void Disconnect()
        {
            // Passes false, so a disconnect the user requests is not reported back as a dropped
            // device.
            mainViewModel.Disconnect(false);
        }

        public override bool IsConnected()
        {
            return mainViewModel.IsConnected();
        }

        public override void SetLocalization(string lanId)
        {
            // The language is changed only when it differs from the current one.
            if (localizationManager.CurrentLanguage != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }

        private MainContentViewModel mainViewModel;
        private LocalizationManager localizationManager;
    }

    public class FW102CPluginUI : IPluginUI
    {
        public FW102CPluginUI(bool isStandAlone)
        {
            // The theme and resource dictionaries are loaded only in host mode.
            if (!isStandAlone)
            {
                ApplicationTheme.SetFontAndColor(ThemeType.Material, ThemeColor.Dark);
                ApplicationResourcesManager.LoadResourceDictionaries(ThemeType.Material);
            }
        }

        /// <summary>
        /// Gets the main UI of the device.
        /// </summary>
        /// <returns></returns>
        public System.Windows.FrameworkElement GetMainView()
        {
            // Created on the first call and cached, so the controller and later callers share one
            // view instance.
            if (mainContent == null)
            {
                mainContent = new View.MainContent();
            }

            return mainContent;
        }

        /// <summary>
        /// Gets the task element of the device, such as the Ribbon
        /// </summary>
        /// <returns></returns>
        public System.Windows.FrameworkElement GetTopView()
        {
            if(ribbonContent == null)
            {
                // Created on the first call, after which every call returns the same ribbon
                // instance.
                ribbonContent = new View.RibbonContent();
            }
            return ribbonContent;
        }

        private View.RibbonContent ribbonContent;
        private View.MainContent mainContent;
    }
}
