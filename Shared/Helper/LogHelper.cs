/*
 * Formats each entry as the local time to the millisecond, a level and the message, adds the
 * exception's full text on the following lines when one is given, and appends the entry to Log.txt
 * in ThorlabsProduct.PersonalizationDirectory.
 */
using System;
using System.IO;

namespace Thorlabs.FW102C.Shared.Helper
{
    /// <summary>
    /// Appends timestamped lines to Log.txt beside the per-user settings file.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object SyncObject = new object();

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Error(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        private static void Write(string level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }
            // The lock serializes writers only within this process, so entries from two threads
            // never interleave in the file.
            lock (SyncObject)
            {
                File.AppendAllText(Path.Combine(ThorlabsProduct.PersonalizationDirectory, "Log.txt"), line + Environment.NewLine);
            }
        }
    }
}
