/*
 * Exposes the filter wheel to a host through DeviceSDK's actions, which are named by strings. The
 * numeric query answers "GetPosition", and the numeric command handles "SetPosition". The numeric
 * query returns 0 for any other name, the numeric command ignores other names, the string query
 * returns an empty string and the string command does nothing.
 */
#region usings

using System;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Shared;
using Thorlabs.FW102C.Shared.Helper;
using Thorlabs.PluginInterfaces;

#endregion

namespace Thorlabs.FW102C.Plugin.Plugin
{
    public class FW102CSDK : DeviceSDK
    {
        private readonly FW102CDataService dataService;
        public FW102CSDK(FW102CDataService _dataService)
        {
            dataService = _dataService;
        }
        public override string GetActions()
        {
            // Passes the service's own type, so the action list comes from FW102CDataService.
            return dataService.GetActions(typeof(FW102CDataService));
        }

        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            returnValue = 0;
            try
                {
                if(actionName == "GetPosition")
                    {
                    returnValue = dataService.GetPosition();
                    }
                else
                    returnValue = 0;
                }
            catch(Exception)
                {
                // throw; rethrows the original exception with its stack trace intact.
                throw;
                }
        }

        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            returnValue = "";
        }

        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
                {
                // The cast truncates toward zero: 2.9 becomes position 2 and -1.5 becomes -1.
                if(actionName == "SetPosition")
                    dataService.SetPosition((int)paramValue);
                }
            catch(Exception)
                {
                throw;
                }
        }

        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
        }  
    }
}
