/*
 * Settings dialog content that passes its close callback to the shared model and lets the caller
 * cancel pending settings through the model's cancel command.
 */
using System;
using System.Windows.Controls;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.ViewModel;

namespace Thorlabs.FW102C.Plugin.View
{
    /// <summary>
    /// ModeOption.xaml 的交互逻辑
    /// </summary>
    public partial class ModeOption : UserControl
    {
        public ModeOption(Action action)
        {
            InitializeComponent(); 
            FW102CModel.Instance.OptionCloseAction = action;          
        }
        public void CancelConfig()
        {
            FW102CModel.Instance.CancelSettingsCmd.Execute();
        }
    }
}
