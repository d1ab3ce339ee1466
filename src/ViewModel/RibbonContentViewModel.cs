/*
 * Backs the ribbon: it exposes button and icon sizes read from AppearanceConfiguration, and two
 * commands that save and load the wheel's configuration as XML. Saving asks FW102CModel for a
 * profile, serializes it in memory, and writes it to the file the user picks. Loading deserializes
 * the chosen file, checks that its position count matches the device, and applies it on a pool
 * task while FW102CModel.IsImporting is set. Both commands are enabled only when no sequence is
 * running and the wheel is not moving. Results appear through UpdateStatusEvent or
 * Untils.WriteAndShowError, and the folder last used is stored with Untils.SetCurrentDirectory.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls.RibbonView;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Event;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Shared.Common;

namespace Thorlabs.FW102C.Plugin.ViewModel
{
    public class RibbonContentViewModel : BindableBase
    {
        public ButtonSize RibbonButtonSize
        {
            get
            {
                // The ribbon shows large buttons when button text is displayed, and small ones
                // otherwise.
                if (AppearanceConfiguration.IsButtonTextDisplay)
                {
                    return global::Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
                }
                else
                {
                    return global::Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
                }
            }
        }

        public bool IsButtonTextDisplay
        {
            get
            {
                return AppearanceConfiguration.IsButtonTextDisplay;
            }
        }
        public int ButtonSize
        {
            get
            {
                return AppearanceConfiguration.RibbonButtonSize;
            }
        }
        public int IconSize
        {
            get
            {
                return AppearanceConfiguration.RibbonIconSize;
            }
        }

        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public ICommand SaveConfigCommand { get; set; }
        public ICommand LoadConfigCommand { get; set; }

        public RibbonContentViewModel()
        {
            SaveConfigCommand = new DelegateCommand(SaveConfigCommandExecute, SaveConfigCommandCanExecute);
            LoadConfigCommand = new DelegateCommand(LoadConfigCommandExecute, LoadConfigCommandCanExecute);
        }

        private void SaveConfigCommandExecute()
        {
            try
            {
                FW102CModel.Instance.SaveProfile(out FW102CProfileModel profile);
                int res = SaveProfile(profile);
                // A result of 1 becomes an exception, so it goes through the same error message as
                // a serialization failure. A result of -1, a cancelled dialog, shows nothing.
                if (res == 0) // ok
                {
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(new UpdateStatusEventArgs(SoftwareStatus.Normal, localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileSucceeded)));
                }
                else if (res == 1)
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                string message = "Failed to save profile!";
                Untils.WriteAndShowError(localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileFailed), message, ex);
            }
        }

        private bool SaveConfigCommandCanExecute()
        {
            // Saving is disabled while a sequence runs or the wheel moves.
            return !FW102CModel.Instance.IsSequenceRunning && !FW102CModel.Instance.IsMoving;
        }

        public int SaveProfile(FW102CProfileModel profile)
        {

            // The dialog opens in the last folder used.
            string initPath = Untils.GetCurrentDirectory();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(FW102CProfileModel));
            //Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlgSaveProfile = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = initPath, // Default directory
                Filter = "Xml files (*.xml)|*.xml;" // Filter files by extension
            };

            //Process save file dialog to get sequences profile path
            if (dlgSaveProfile.ShowDialog() == true)
            {
                // The folder is the file name up to its last backslash, and it is checked for
                // write permission before anything is written.
                if (!Untils.HasWritePrivilege(dlgSaveProfile.FileName.Substring(0, dlgSaveProfile.FileName.LastIndexOf('\\'))))
                {
                    return 1;
                }
                // The profile is serialized to memory first, so a failure leaves an existing file
                // as it was.
                using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
                {
                    try
                    {
                        xmlSerializer.Serialize(buffer, profile);
                    }
                    catch (Exception)
                    {
                        // Serialization failures are reported as 1, the same code as a missing
                        // write permission.
                        return 1;
                    }
                    // The file is written only after serialization has succeeded.
                    System.IO.File.WriteAllBytes(dlgSaveProfile.FileName, buffer.ToArray());
                }
                // The folder is remembered only after a successful save.
                initPath = dlgSaveProfile.FileName.Substring(0, dlgSaveProfile.FileName.LastIndexOf('\\'));
                Untils.SetCurrentDirectory(initPath);
                return 0;
            }

            // -1 means the user cancelled the dialog.
            return -1;
        }

        private void LoadConfigCommandExecute()
        {
            // Set before the dialog opens, and cleared on every path: mismatch, cancel, read
            // failure, or the end of the background task.
            FW102CModel.Instance.IsImporting = true;
            int res = LoadProfile(out FW102CProfileModel profile);
            if(res == 0)
            {
                // A profile whose position count differs from the connected wheel's is rejected
                // with an error status and is not applied.
                if(FW102CModel.Instance.PosCount != profile.PCount)
                {
                    eventAggregator.GetEvent<UpdateStatusEvent>().Publish(new UpdateStatusEventArgs(SoftwareStatus.Error, localizationService.GetLocalizationString(PluginLocalziationKey.DeviceNotMatch)));
                    FW102CModel.Instance.IsImporting = false;
                    return;
                }
                Task.Run(() => {
                    try
                    {
                        // A non-empty result gives the reason the profile could not be applied,
                        // and it is shown as an error status instead of the success message.
                        string invalidReason = FW102CModel.Instance.LoadProfile(profile);
                        if (!string.IsNullOrEmpty(invalidReason))
                        {
                            string fullMessage = localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileFailed)
                                + "\nReason : "
                                + invalidReason;
                            eventAggregator.GetEvent<UpdateStatusEvent>().Publish(new UpdateStatusEventArgs(SoftwareStatus.Error, fullMessage)); 
                        }
                        else
                        {
                            eventAggregator.GetEvent<UpdateStatusEvent>().Publish(new UpdateStatusEventArgs(SoftwareStatus.Normal, localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileSucceeded))); 
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = "Failed to load profile!";
                        Untils.WriteAndShowError(localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileFailed), message, ex);
                    }
                    finally
                    {
                        // Cleared even when applying the profile throws.
                        FW102CModel.Instance.IsImporting = false;
                    }
                });
                // The task clears the import flag when it has applied the profile.
                return;
            }
            else if(res == 1)
            {
                string message = "Failed to load profile!";
                // A profile that could not be opened or deserialized is shown as an error. A
                // cancelled dialog, -1, falls through to clearing the flag without a message.
                Untils.WriteAndShowError(localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileFailed), message);
            }
            FW102CModel.Instance.IsImporting = false;
        }

        private bool LoadConfigCommandCanExecute()
        {
            // Loading is disabled under the same conditions as saving: a running sequence or a
            // moving wheel.
            return !FW102CModel.Instance.IsSequenceRunning && !FW102CModel.Instance.IsMoving;
        }

        /// <summary>
        /// Returns -1 with a null profile when cancelled, 1 with a null profile when the file cannot
        /// be opened or its XML deserialized, and 0 on success.
        /// </summary>
        private int LoadProfile(out FW102CProfileModel profile)
        {
            string initPath = Untils.GetCurrentDirectory();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(FW102CProfileModel));
            //Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlgLoadProfile = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initPath, // Default directory
                Filter = "Xml files (*.xml)|*.xml;" // Filter files by extension
            };

            if (!(bool)dlgLoadProfile.ShowDialog())
            {
                profile = null;
                return -1;
            }
            try
            {
                // The file is opened read-only with read sharing, so other readers of the file do
                // not make the load fail.
                using (System.IO.FileStream fs = new System.IO.FileStream(dlgLoadProfile.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    profile = (FW102CProfileModel)xmlSerializer.Deserialize(fs);
                }
            }
            catch (Exception)
            {
                profile = null;
                return 1;
            }
            // The folder is remembered only after a successful load.
            initPath = dlgLoadProfile.FileName.Substring(0, dlgLoadProfile.FileName.LastIndexOf('\\'));
            Untils.SetCurrentDirectory(initPath);
            return 0;
        }
    }
}
