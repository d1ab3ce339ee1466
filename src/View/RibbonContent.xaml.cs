/*
 * Ribbon panel for the plugin. When the plugin is hosted rather than standalone, it takes the
 * host's main brush and shows an options button that opens ModeOption in a modal window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.Plugin;

namespace Thorlabs.FW102C.Plugin.View
{
    /// <summary>
    /// RibbonContent.xaml 的交互逻辑
    /// </summary>
    public partial class RibbonContent : UserControl
    {
        static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public RibbonContent()
        {
            InitializeComponent();
            // Only a hosted plugin gets the host background brush and a visible options button.
            if (!FW102CPlugin.IsStandAlone)
            {
                Background = (SolidColorBrush)FindResource(MaterialResourceKey.MainBrush);
                OptionButton.Visibility = Visibility.Visible;
            }
        }

        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            Style windowStyle = (Style)Application.Current.FindResource("RadWindowStyle");
            RadWindow window = new RadWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Header = localizationService.GetLocalizationString(
                     PluginLocalziationKey.SettingRibbonButton),
                Height = 450,
                Width = 800,
                ResizeMode = ResizeMode.NoResize,
                Style = windowStyle
            };
            RadWindowInteropHelper.SetShowInTaskbar(window, false);
            // The lambda closes this same window, and ModeOption stores it on the shared model as
            // OptionCloseAction.
            ModeOption content = new ModeOption(()=>window.Close());
            Grid grid = new Grid { Margin = new Thickness(10) };
            grid.Children.Add(content);
            window.Content = grid;
            // ShowDialog blocks until the window closes, and the window is kept out of the
            // taskbar.
            window.ShowDialog();
        }
    }
}
