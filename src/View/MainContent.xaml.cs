/*
 * Hosts the sequence grid and handles its user actions: exporting the grid to CSV, importing
 * sequences from CSV into the shared model, keeping the selected or newest row in view, and
 * copying one delay value to every sequence. The view model is created here as the data context,
 * while sequence data lives on the FW102CModel singleton. The context menu handler stores the
 * clicked cell, and the apply-to-all handler reads it later, so the menu must have opened on a
 * cell first.
 */
using System;
using System.IO;
using System.Linq;
using Telerik.Windows;
using System.Windows.Controls;
using System.Text;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Event;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.Model.Base;
using Thorlabs.FW102C.Plugin.ViewModel;

namespace Thorlabs.FW102C.Plugin.View
{
    /// <summary>
    /// MainContent.xaml 的交互逻辑
    /// </summary>
    public partial class MainContent : UserControl
    {
        private MainContentViewModel vm;
        /// <summary>
        /// Cell under the pointer when the context menu last opened. It is set only for a DelayTime
        /// cell and is null otherwise, and OnApplyToAll reads its value.
        /// </summary>
        private GridViewCell contenxtOpeningCell;
        static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();
        public MainContent()
        {
            // The view model becomes DataContext before InitializeComponent, so the bindings
            // created from XAML resolve against it from the start.
            vm = new MainContentViewModel();
            DataContext = vm;
            InitializeComponent();
            FW102CModel.Instance.RaiseMoveToTargetEventHandler += Instance_RaiseMoveToTargetEventHandler;
        }

        private void Instance_RaiseMoveToTargetEventHandler(object sender, EventArgs e)
        {
            if (FW102CModel.Instance.SequenceCollection.Count <= 0)
            {
                return;
            }
            try
            {
                // With no selection it scrolls to the last row, so the newest item is shown;
                // otherwise it scrolls to the selected sequence. Exceptions from scrolling are
                // ignored.
                if (FW102CModel.Instance.SelectedSequence == null)
                {
                    SequenceGrid.ScrollIntoViewAsync(SequenceGrid.Items.Count - 1);
                }
                else
                {
                    SequenceGrid.ScrollIntoViewAsync(FW102CModel.Instance.SelectedSequence);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnSaveSequence(object sender, RadRoutedEventArgs e)
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "CSV (Comma delimited)|*.csv"
            };
            saveDialog.InitialDirectory = Untils.GetCurrentDirectory();
            try
            {
                if (saveDialog.ShowDialog().Value)
                {
                    using (var fileStream = saveDialog.OpenFile())
                    {
                        // The grid exports to an in-memory buffer so the text can be rewritten
                        // before it reaches the chosen file. The buffer is rewound before it is
                        // read.
                        var exportStream = new MemoryStream();
                        SequenceGrid.Export(exportStream, new GridViewCsvExportOptions
                        {
                            ShowColumnHeaders = true,
                        });
                        exportStream.Seek(0, SeekOrigin.Begin);

                        var csvText = new StreamReader(exportStream).ReadToEnd();
                        var builder = new StringBuilder();
                        foreach (string item in csvText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Each line loses its first and last character, and every "," between
                            // fields becomes a plain comma, so "1","500" is written as 1,500.
                            // Empty lines are dropped by the split.
                            string line = item.Substring(1, item.Length - 2);
                            line = line.Replace("\",\"", ",");
                            builder.AppendLine(line);
                        }
                        // The text is written as UTF-8 into the stream the dialog opened. Flush
                        // and Close push it out before the using block disposes the file stream.
                        var writer = new StreamWriter(fileStream, Encoding.UTF8);
                        writer.Write(builder);
                        writer.Flush();
                        writer.Close();
                    }
                    // Remembers the chosen file's folder for the next dialog by cutting the path
                    // at its last backslash, so folder\seq.csv gives folder.
                    Untils.SetCurrentDirectory(saveDialog.FileName.Substring(0, saveDialog.FileName.LastIndexOf('\\')));
                    vm.OnStatusChange(new UpdateStatusEventArgs
                        (SoftwareStatus.Normal, localizationService.GetLocalizationString(PluginLocalziationKey.ExportSucceeded)));
                }
            }
            catch (Exception ex)
            {
                string message = "Export sequence failed!";
                Untils.WriteAndShowError(localizationService.GetLocalizationString(PluginLocalziationKey.ExportFailed), message, ex);
                vm.OnStatusChange(new UpdateStatusEventArgs
                        (SoftwareStatus.Error, localizationService.GetLocalizationString(PluginLocalziationKey.ExportFailed)));
            }
        }

        private void OnLoadSequence(object sender, RadRoutedEventArgs e)
        {
            // The model is flagged as importing while the dialog and load run. The flag is cleared
            // in the finally block and again after the dialog, which also covers a cancelled
            // dialog.
            FW102CModel.Instance.IsImporting = true;
            var openDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "CSV (Comma delimited)|*.csv"
            };
            openDialog.InitialDirectory = Untils.GetCurrentDirectory();
            if (openDialog.ShowDialog() == true)
            {
                try
                {
                    // The file is opened read-only with FileShare.ReadWrite, so it can be read
                    // even while another program holds it open for writing.
                    using (var fileStream = System.IO.File.Open(openDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Lines are split on "\n" and the first line is skipped as the header.
                        // Each remaining line is parsed by FW102CSequenceModel.FromCsv, and a
                        // parse failure ends in the catch below.
                        var sequences = new StreamReader(fileStream).
                            ReadToEnd().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).
                            Skip(1).Select(v => FW102CSequenceModel.FromCsv(v)).ToList();
                        // At most 256 sequences are imported, so with 300 data lines the last 44
                        // are dropped.
                        if (sequences.Count > 256)
                        {
                            sequences.RemoveRange(256, sequences.Count - 256);
                        }
                        FW102CModel.Instance.ImportSequences(sequences);
                    }
                    Untils.SetCurrentDirectory(openDialog.FileName.Substring(0, openDialog.FileName.LastIndexOf('\\')));
                    vm.OnStatusChange(new UpdateStatusEventArgs
                        (SoftwareStatus.Normal, localizationService.GetLocalizationString(PluginLocalziationKey.ImportSucceeded)));
                }
                catch (Exception ex)
                {

                    string message = "Import sequence failed!";
                    Untils.WriteAndShowError(localizationService.GetLocalizationString(PluginLocalziationKey.ImportFailed), message, ex);
                    vm.OnStatusChange(new UpdateStatusEventArgs
                        (SoftwareStatus.Error, localizationService.GetLocalizationString(PluginLocalziationKey.ImportFailed)));
                }
                finally
                {
                    FW102CModel.Instance.IsImporting = false;
                }
            }
            FW102CModel.Instance.IsImporting = false;
        }

        private void SequenceGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            SequenceGrid.ScrollIntoViewAsync(e.AddedItems[0]);
        }

        private void RadContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            if (sender is RadContextMenu contextMenu)
            {
                GridViewCell element = contextMenu.GetClickedElement<GridViewCell>();

                // The third menu item is shown only when the menu opens on a DelayTime cell, and
                // that cell is stored. Anywhere else the item is hidden and the stored cell is
                // cleared.
                if (element != null && element.DataColumn.UniqueName == "DelayTime")
                {
                    contenxtOpeningCell = element;
                    (contextMenu.Items[2] as RadMenuItem).Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    contenxtOpeningCell = null;
                    (contextMenu.Items[2] as RadMenuItem).Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void OnApplyToAll(object sender, RadRoutedEventArgs e)
        {
            if (contenxtOpeningCell != null)
            {
                // The cell value must be a boxed int for this cast to succeed. Every sequence in
                // the shared collection then receives that delay.
                int delayTime = (int)contenxtOpeningCell.Value;
                foreach (FW102CSequenceModel item in FW102CModel.Instance.SequenceCollection)
                {
                    item.DelayTime = delayTime;
                }
            }
        }
    }
}
