// Stand-in for the host program that loads the filter-wheel plugin, which cannot be had here: the
// shortest host that does the host's part. It lists the wheels, creates the plugin hosted (no
// argument) or stand-alone (one argument, after running a bootstrapper as the stand-alone
// application does), connects the first wheel, shows the plugin's views in one window, tells the
// user when the wheel is reported dropped, and disconnects when the window closes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Unity;
using Thorlabs.FW102C.Plugin.Plugin;
using Thorlabs.FW102C.Shared.Common;
using Thorlabs.PluginInterfaces;

namespace ExampleHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            app.Startup += (sender, e) => Start(app, args.Length == 1);
            app.Run();
        }

        private static void Start(Application app, bool isStandAlone)
        {
            var entry = new FW102CPluginEntry();
            var devices = entry.GetAvailableDevices();
            if (devices.Length == 0)
            {
                MessageBox.Show("No filter wheel is attached.");
                app.Shutdown();
                return;
            }

            DevicePlugin plugin;
            if (isStandAlone)
            {
                new UnityBootstrapper().Run();
                plugin = (DevicePlugin)devices[0].CreatePlugin();
                ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<DeviceDisconectedEvent>().Subscribe(
                    args => app.Dispatcher.BeginInvoke(new Action(() => ShowDropped(args.SerialNo))));
            }
            else
            {
                plugin = entry.CreatePlugin();
                plugin.GetControler().DeviceDroppedEvent += (sender, serialNo) => ShowDropped(serialNo);
            }

            var controller = plugin.GetControler();
            controller.SetLocalization(CultureInfo.CurrentUICulture.Name);
            var ui = plugin.GetPluginUI();
            var top = ui.GetTopView();
            DockPanel.SetDock(top, Dock.Top);
            var panel = new DockPanel();
            panel.Children.Add(top);
            panel.Children.Add(ui.GetMainView());
            var window = new Window { Title = devices[0].Product + " " + devices[0].SerialNumber, Width = 800, Height = 600, Content = panel };
            window.Closed += (sender, e) => controller.Disconnect();
            app.MainWindow = window;
            window.Show();

            try
            {
                controller.Connect(devices[0].SerialNumber);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(window, ex.Message);
            }
        }

        private static void ShowDropped(string serialNo)
        {
            MessageBox.Show(Application.Current.MainWindow, $"The filter wheel {serialNo} was disconnected.");
        }
    }
}
