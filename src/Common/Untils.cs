/*
 * Static helpers for the plugin that do three jobs: map an enum value or a string to a
 * PluginLocalziationKey by member name, show a localized error alert on the UI thread and log it,
 * and keep a remembered directory under the "currentDirectory" key of the personalization config.
 * GetCurrentDirectory reads the key that SetCurrentDirectory writes. It returns the stored path
 * only if HasWritePrivilege accepts it, and otherwise falls back to the user's Personal folder.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Thorlabs.FW102C.Shared.Helper;
using Thorlabs.FW102C.Shared;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Converter;

namespace Thorlabs.FW102C.Plugin.Common
{
    public static class Untils
    {
        /// <summary>
        /// 获取对应本地化ID
        /// </summary>
        /// <param name="value">ID</param>
        /// <param name="localziationKey">本地化ID</param>
        /// <returns></returns>
        public static bool GetLocalziationKey(Object value, ref PluginLocalziationKey localziationKey)
        {
            // value must not be null, since GetType is called on it directly. Neither branch
            // matches other types, which return false.
            if (value.GetType().IsEnum)
            {
                System.Type type = value.GetType();
                // The value is matched by member name, not by number. Each name is parsed back and
                // compared with value, so with aliased members every name sharing that value gets
                // a chance to match a PluginLocalziationKey name.
                foreach (string item in System.Enum.GetNames(type))
                {
                    System.Enum cur = (System.Enum)System.Enum.Parse(type, item);
                    // TryParse always assigns its out argument, so a failed attempt leaves
                    // localziationKey at its default even when the method returns false.
                    if (value.Equals(cur) && System.Enum.TryParse<PluginLocalziationKey>(item, out localziationKey))
                        return true;
                }
            }
            else if (value is string)
            {
                string str = value as string;
                // Matching is case-sensitive. A numeric string such as "3" also parses, even if no
                // key has that number.
                if (System.Enum.TryParse<PluginLocalziationKey>(str, out localziationKey))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 弹窗提示错误
        /// </summary>
        /// <param name="message">文本信息</param>
        /// <param name="log">日志信息</param>
        /// <param name="e">异常</param>
        public static void WriteAndShowError(string message, string log, Exception e = null)
        {
            // Invoke runs the lambda on the UI thread, so this can be called from worker threads.
            // The caller waits until the lambda returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogParameters param = new DialogParameters()
                {
                    Header = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.DeviceStatusError),
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                };
                // The fixed width of 250 with wrapping keeps long messages from stretching the
                // dialog.
                param.Content = new TextBlock() { Text = message, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, Width = 250 };
                if (Application.Current != null)
                {
                    RadWindow.Alert(param);
                    LogHelper.Error(log, e);
                }
            });
        }

        /// <summary>
        /// 获取当前活动当前路径
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentDirectory()
        {
            string path;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                string determinePath = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                // A stored path is used only while it still exists and passes the write check.
                // Otherwise the Personal folder is used, and the stale setting stays in the
                // config.
                path = HasWritePrivilege(determinePath) ? determinePath : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return path;
        }

        /// <summary>
        /// 判断路径是否可读可写
        /// </summary>
        /// <param name="dirpath">路径</param>
        /// <returns></returns>
        public static bool HasWritePrivilege(string dirpath)
        {
            bool writeAllow = false;
            bool writeDeny = false;

            //路径为空
            if (dirpath == null)
            {
                return false;
            }

            //判断路径是否存在
            if (!System.IO.Directory.Exists(dirpath))
            {
                return false;
            }

            System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(dirpath);
            DirectorySecurity acl = d.GetAccessControl();
            if (acl == null)
            {
                return false;
            }

            // Both explicit and inherited rules are read, and identities are taken as SIDs. Rules
            // for every identity count, not only the current user's.
            AuthorizationRuleCollection rules = acl.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
            // Write is a combination of flags, so a rule counts only if it grants or denies every
            // Write bit. A rule with just WriteData is ignored.
            var filesystemAccessRules = rules.Cast<FileSystemAccessRule>().Where(rule => (FileSystemRights.Write & rule.FileSystemRights) == FileSystemRights.Write);
            foreach (FileSystemAccessRule item in filesystemAccessRules)
            {
                switch (item.AccessControlType)
                {
                    case AccessControlType.Allow:
                        writeAllow = true;
                        break;
                    case AccessControlType.Deny:
                        writeDeny = true;
                        break;
                    default:
                        break;
                }
            }
            // A deny always wins. If one SID has an allow-write rule and another has a deny-write
            // rule, the result is false. A directory with no write rules also gives false.
            return writeAllow && !writeDeny;
        }

        /// <summary>
        /// 设置当前路径
        /// </summary>
        /// <param name="currentDirectory">当前路径</param>
        public static void SetCurrentDirectory(string currentDirectory)
        {
            var config = ThorlabsProduct.PersonalizationConfig;
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }
            try
            {
                // Modified mode writes only changed settings. Any save error is swallowed, so the
                // caller is never told whether the path was persisted.
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
            }
        }
    }
}
