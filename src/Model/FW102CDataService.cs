/*
 * Device wrapper around the native FW102CCommandProvider calls, built on the shared DataService
 * base. Opening first closes any handle already held, then stores the serial number and starts the
 * base queue thread. Closing stops that thread before releasing the handle. Each getter and setter
 * runs its native call through the base Invoke, treats any nonzero native result as failure, and
 * throws. GetActions reflects over methods marked ExportActionAttribute to produce a JSON
 * description of callable actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;
using Newtonsoft.Json;

namespace Thorlabs.FW102C.Plugin.Model
{
    public class FW102CDataService : Shared.DeviceDataService.DataService
    {
        /// <summary>
        /// ERROR also marks "no handle" in deviceHandle after a close. SUCCESS is 1, unlike the
        /// native convention where 0 means success; the open and close methods translate between
        /// the two.
        /// </summary>
        public const int ERROR = -1;
        public const int SUCCESS = 1;

        public FW102CDataService() : base()
        {

        }

        /// <summary>
        /// Uses OpenDevice's defaults of 115200 baud and a timeout of 10.
        /// </summary>
        public override int TryOpenDevice(string serialNo)
        {
            return OpenDevice(serialNo);
        }

        public override int TryCloseDevice()
        {
            // When not connected, this returns SUCCESS without calling the native library.
            if (IsConnected)
            {
                try
                {
                    // The queue thread is stopped before the native close, so queued work ends
                    // before the handle goes away. deviceHandle is reset to ERROR even if Close
                    // reports failure.
                    StopQueueThread();
                    var rt = FW102CCommandProvider.Close(deviceHandle);
                    deviceHandle = ERROR;
                    return rt == 0 ? SUCCESS : ERROR;
                }
                catch (Exception)
                {

                    throw;
                }
            }
            else return SUCCESS;
        }

        public int OpenDevice(string serialNo, int baudRate = 115200, int timeout = 10)
        {
            try
            {
                // Releases any previously opened device, for example when switching serial
                // numbers. Its result is ignored. If it throws, the catch below returns ERROR and
                // clears SerialNO.
                TryCloseDevice();
                deviceHandle = FW102CCommandProvider.Open(serialNo, baudRate, timeout);
                // A negative handle means the open failed. In that case SerialNO is cleared and
                // deviceHandle keeps the negative value.
                if (deviceHandle >= 0)
                {
                    SerialNO = serialNo;
                    StartQueueThread();
                    return SUCCESS;
                }
                else
                {
                    SerialNO = "";
                    return ERROR;
                }

            }
            catch (Exception)
            {
                SerialNO = "";
                return ERROR;
            }
        }

        [ExportActionAttribute]
        public int GetPosition()
        {
            int position = 0;
            // The lambda captures position, so whatever the native call writes through ref lands
            // in this local.
            var rt = Invoke(() => FW102CCommandProvider.GetPosition(deviceHandle, ref position));
            if (rt != 0)
            {
                throw new Exception("Get Position Failed");
            }
            return position;
        }

        public int GetPositionCount()
        {
            int positionCount = 0;
            var rt = Invoke(() => FW102CCommandProvider.GetPositionCount(deviceHandle, ref positionCount));
            if (rt != 0)
            {
                throw new Exception("Get Position Count Failed");
            }
            return positionCount;
        }

        public int GetTriggerMode()
        {
            int trigger = 0;
            var rt = Invoke(() => FW102CCommandProvider.GetTriggerMode(deviceHandle, ref trigger));
            if (rt != 0)
            {
                throw new Exception("Get Trigger Mode Failed");
            }
            return trigger;
        }

        public int GetSpeedMode()
        {
            int speed = 0;
            var rt = Invoke(() => FW102CCommandProvider.GetSpeedMode(deviceHandle, ref speed));
            if (rt != 0)
            {
                throw new Exception("Get Speed Mode Failed");
            }
            return speed;
        }

        public int GetSensorMode()
        {
            int sensor = 0;
            var rt = Invoke(() => FW102CCommandProvider.GetSensorMode(deviceHandle, ref sensor));
            if (rt != 0)
            {
                throw new Exception("Get Sensor Mode Failed");
            }
            return sensor;
        }

        [ExportActionAttribute]
        public void SetPosition([Parameter(Name = "Position", Min = 1, Max = 12, MaxEx = "0")]int position)
        {
            var rt = Invoke(() => FW102CCommandProvider.SetPosition(deviceHandle, position));
            if (rt != 0)
            {
                throw new Exception($"SetPosion to {position} failed");
            }
        }

        public void SetPositionCount(int positionCount)
        {
            var rt = Invoke(() => FW102CCommandProvider.SetPositionCount(deviceHandle, positionCount));
            if (rt != 0)
            {
                throw new Exception($"SetPositionCount to {positionCount} Failed");
            }
        }

        public void SetTriggerMode([Parameter(Name = "TriggerMode", Min = 0, Max = 1)]FilterTriggerMode triggerMode)
        {
            // The enum is passed to the native call as its integer value with no range check here;
            // the native result decides success.
            var rt = Invoke(() => FW102CCommandProvider.SetTriggerMode(deviceHandle, (int)triggerMode));
            if (rt != 0)
            {
                throw new Exception($"SetTriggerMode to {triggerMode} Failed");
            }
        }

        public void SetSpeedMode([Parameter(Name = "SpeedMode", Min = 0, Max = 1)]FilterSpeedMode speedMode)
        {
            var rt = Invoke(() => FW102CCommandProvider.SetSpeedMode(deviceHandle, (int)speedMode));
            if (rt != 0)
            {
                throw new Exception($"SetSpeedMode to {speedMode} Failed");
            }
        }

        public void SetSensorMode([Parameter(Name = "SensorMode", Min = 0, Max = 1)]FilterSensorMode sensorMode)
        {
            var rt = Invoke(() => FW102CCommandProvider.SetSensorMode(deviceHandle, (int)sensorMode));
            if (rt != 0)
            {
                throw new Exception($"SetSensorMode to {sensorMode} Failed");
            }
        }

        /// <summary>
        /// Reads up to 256 bytes, decodes the first 255 as UTF-8, and keeps the text before the
        /// first NUL. If that text contains a carriage return, the part after the first one is
        /// returned. For example, "A\rB" gives "B" and "A\rB\rC" also gives "B".
        /// </summary>
        public string GetId()
        {
            var id = new byte[256];
            var rt = Invoke(() => FW102CCommandProvider.GetId(deviceHandle, id));
            if (rt != 0)
            {
                throw new Exception("Get Id Failed");
            }
            else
            {
                var rsp = Encoding.UTF8.GetString(id, 0, 255);
                var ss = rsp.Split('\0');
                if (ss == null || ss.Length == 0)
                    return null;

                string idText = ss[0];
                if (ss.Length >= 2 && idText.Contains("\r"))
                {
                    idText = idText.Split('\r')[1];
                }
                return idText;
            }
        }

        /// <summary>
        /// Per the native documentation, this persists the current settings to the device's
        /// non-volatile memory so that they survive a power cycle.
        /// </summary>
        public void SaveSettings()
        {
            var rt = Invoke(() => FW102CCommandProvider.Save(deviceHandle));
            if (rt != 0)
            {
                throw new Exception("Save Settings Failed");
            }
        }

        /// <summary>
        /// Scans t's public methods, including inherited ones, and emits one DeviceAction per
        /// method marked ExportActionAttribute; in this class those are GetPosition and
        /// SetPosition. Every parameter of an exported method must carry ParameterAttribute,
        /// because the attribute is dereferenced without a null check. When MaxEx is set, the
        /// device is queried for its position count, so it must be connected at that time.
        /// </summary>
        public string GetActions(Type t)
        {
            List<DeviceAction> actions = new List<DeviceAction>();
            var ms = t.GetMethods();
            foreach (var m in ms)
            {
                if (Attribute.GetCustomAttribute(m, typeof(ExportActionAttribute)) is ExportActionAttribute e)
                {
                    DeviceAction action = new DeviceAction
                    {
                        Name = m.Name,
                    };
                    action.ReturnType = ConvertToBaseType(m.ReturnType);
                    action.Unit = e.Unit;
                    action.Parameters = new List<ActionParameter>();
                    foreach (var p in m.GetParameters())
                    {
                        var parameterAttribute = (ParameterAttribute)Attribute.GetCustomAttribute(p, typeof(ParameterAttribute));
                        var actionParameter = new ActionParameter();
                        if (string.IsNullOrEmpty(parameterAttribute.Name))
                        {
                            actionParameter.Name = p.Name;
                        }
                        else actionParameter.Name = parameterAttribute.Name;
                        if (!string.IsNullOrEmpty(parameterAttribute.MaxEx))
                        {
                            var pos = GetPositionCount();
                            actionParameter.Max = pos;
                        }
                        else actionParameter.Max = parameterAttribute.Max;
                        actionParameter.Min = parameterAttribute.Min;
                        actionParameter.Unit = parameterAttribute.Unit;
                        actionParameter.ParamType = ConvertToBaseType(p.ParameterType);
                        if (actionParameter.ParamType == BaseType.Enum)
                        {
                            var names = Enum.GetNames(p.ParameterType);
                            for (int i = 0; i < names.Length; i++)
                            {
                                // Builds a flat "Name,Value" list. An enum with members A=0 and
                                // B=1 produces "A,0,B,1".
                                actionParameter.EnumDefinition += $"{names[i]},{Convert.ToInt32(Enum.Parse(p.ParameterType, names[i]))}";
                                if (i != names.Length - 1)
                                {
                                    actionParameter.EnumDefinition += ",";
                                }
                            }
                        }
                        action.Parameters.Add(actionParameter);
                    }
                    actions.Add(action);
                }
            }
            return JsonConvert.SerializeObject(actions, Formatting.Indented);
        }

        /// <summary>
        /// Maps CLR types to the action schema. Types other than void, int, double, string, or an
        /// enum fall through to Void, so such values would be described as having no type.
        /// </summary>
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void))
            {
                return BaseType.Void;
            }
            else if (t == typeof(int))
            {
                return BaseType.Int;
            }
            else if (t == typeof(double))
            {
                return BaseType.Double;
            }
            else if (t == typeof(string))
            {
                return BaseType.String;
            }
            else if (t.IsEnum)
            {
                return BaseType.Enum;
            }
            return BaseType.Void;
        }
    }
}
