using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.FW102C.Shared;
using System.Runtime.InteropServices;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.FW102C.Plugin.Model
{
    public class FW102CCommandProvider
    {
        /// <summary>
        /// All imports bind to this native library with the Cdecl calling convention.
        /// </summary>
        const string LibraryPath = "FilterWheel102_win32.dll";

        /// <summary>
        /// List available filter wheels.
        /// </summary>
        /// <param name="b">A string consisting of device list separated with blanks.</param>
        /// <param name="size">The string length limit.</param>
        /// <returns>If the function succeeds, the return value indicates the number of available filter wheels. If it fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int List(byte[] b, int size);

        /// <summary>
        /// Open Filter with input serial No.
        /// </summary>
        /// <param name="serialNo">Filter Serial No.</param>
        /// <param name="nBaud">An integer specifying the baud rate: 115200 (This setting is fixed as of Jan 2017)</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>Return Filter handle.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Open(string serialNo, int nBaud, int timeout);

        /// <summary>
        /// Checks if the device is connected.
        /// </summary>
        /// <param name="serialNo">A serial number.</param>
        /// <returns>0 if the device is open, otherwise -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsOpen(string serialNo);

        /// <summary>
        /// Closes the device. Existing threads may exit unexpectedly.
        /// </summary>
        /// <param name="hdl">Filter handle to close.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Close(int hdl);

        /// <summary>
        /// Reads data from filter
        /// </summary>
        /// <param name="hdl">Filter handle.</param>
        /// <param name="b">The buffer that contains the received data.</param>
        /// <param name="limit">The maximum number of bytes to be read from the slave.</param>
        /// <returns>The return value indicates the number of bytes read if everything succeeds, or -1 if parameters are invalid.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Read(int hdl, byte[] b, int limit);

        /// <summary>
        /// Writes the raw data to the filter
        /// </summary>
        /// <param name="hdl">Filter handle</param>
        /// <param name="b">The buffer that contains the raw data to be written. The buffer must contain a complete protocol message for the slave.</param>
        /// <param name="size">The number of raw bytes of data to be written to the slave</param>
        /// <returns>The function returns 0 if everything succeeds, otherwise -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Write(int hdl, byte[] b, int size);

        /// <summary>
        /// Sends the specified command to the device.
        /// </summary>
        /// <param name="hdl">Filter handle</param>
        /// <param name="b">A string consisting of the command to be sent to the slave.</param>
        /// <param name="size">The length of the string (including the minus sign if any) representing the command argument.</param>
        /// <returns>The function returns 0 if everything succeeds, otherwise -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Set(int hdl, string b, int size);

        /// <summary>
        /// Sends the specified query to the device and returns the data specified as its response(s).
        /// </summary>
        /// <param name="hdl">Filter handle.</param>
        /// <param name="str">A string consisting of the query.</param>
        /// <param name="b">The buffer that contains the received data.</param>
        /// <returns>The return value indicates the number of bytes read if everything succeeds, or -1 if parameters are invalid.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get(int hdl, string str, byte[] b);

        /// <summary>
        /// Purgas the device buffer
        /// </summary>
        /// <param name="hdl">Filter handle</param>
        /// <param name="flag">The flag that specifies the action to be taken:
        ///         0 - Clear input buffer
        ///         1 - Clear output buffer
        ///         2 - Clear input and output buffers</param>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Purge(int hdl, int flag);

        /// <summary>
        /// Instructs the filter wheel to move to the specified position
        /// </summary>
        /// <param name="hdl">Filter wheel handle.</param>
        /// <param name="pos">Filter wheel position. Valid range is from 1 to 12.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetPosition(int hdl, int pos);

        /// <summary>
        /// Sets the number of positions supported by the filter wheel
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="count">Number of positions to set which must be either 6 or 12.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetPositionCount(int hdl, int count);

        /// <summary>
        /// Sets the filter wheel's speed mode in motion.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="speed">speed mode.
        ///         0 - Slow speed
        ///         1 - Fast speed</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSpeedMode(int hdl, int speed);

        /// <summary>
        /// Sets the filter wheel trigger mode.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="mode">Trigger mode 
        ///         0 - Disable trigger output signal
        ///         1 - Enable trigger output signal</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTriggerMode(int hdl, int mode);

        /// <summary>
        /// Sets the filter wheel sensor mode.
        /// </summary>
        /// <param name="hdl">Filter wheel handle.</param>
        /// <param name="mode">Sensor mode
        ///         0 - No sensor
        ///         1 - Position sensor.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSensorMode(int hdl, int mode);

        /// <summary>
        /// Gets the filter wheel current position.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">Filter wheel position. Valid range is from 1 to 12.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPosition(int hdl, ref int value);

        /// <summary>
        /// Gets the filter wheel number of position.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">Number of position</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPositionCount(int hdl, ref int value);

        /// <summary>
        /// Gets the filter wheel's speed mode in motion.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">Speed mode
        ///         0 - Slow speed
        ///         1 - Fast speed</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSpeedMode(int hdl, ref int value);

        /// <summary>
        /// Gets the filter wheel trigger mode.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">Trigger mode
        ///         0 - Disable trigger output signal  
        ///         1 - Enable trigger output signal</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTriggerMode(int hdl, ref int value);

        /// <summary>
        /// Gets the filter wheel sensor mode. This returns undocumented in the status list because Filter wheels are used without a sensor. However, the sensor mode can be set to "Position sensor" as well if it is the need of the user.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">Sensor mode
        ///         0 - No sensor
        ///         1 - Position sensor.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetSensorMode(int hdl, ref int value);

        /// <summary>
        /// Gets the time in milliseconds remaining to reach the currently supplied move position. Be sure that the SetPosition( ) has been invoked before calling this function.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="value">time in milliseconds to move to the new position.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTimeToCurrentPos(int hdl, ref int value);

        /// <summary>
        /// Gets the device unique identifier section of the user data. Note that no E/OPF can be found on the optical device or controller. 
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <param name="b">The buffer that contains the received data.</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetId(int hdl, byte[] b);

        /// <summary>
        /// Saves all settings to non-volatile memory in the device. You need to save the settings explicitly otherwise all settings will be reloaded from non-volatile memory when power-cycled.
        /// </summary>
        /// <param name="hdl">Filter wheel handle</param>
        /// <returns>The return value indicates whether the function is successful or not. If it succeeds, the return value is 0. It fails, the return value is -1.</returns>
        [DllImport(LibraryPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Save(int hdl);

    }
}
