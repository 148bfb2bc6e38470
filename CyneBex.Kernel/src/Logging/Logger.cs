/*
 * Static logging front end: every overload fills in missing arguments and funnels into the last
 * overload, which hands the entry to the kernel's log manager. The defaults are an empty parameter
 * array, INFO level, the default log category, no exception and the current local time. For
 * example, Log("x") becomes an INFO entry in the default category stamped now.
 */
using System;

using CyneBex.Resources;

namespace CyneBex.Kernel.Logging
{
    /// <summary>
    /// A Utility Class for log
    /// </summary>	
    internal class Logger
    {
        #region Log Functions
        public static void Log(string message)
        {
            Log(message, new Object[] { });
        }

        public static void Log(string message, ELogLevel logLevel)
        {
            Log(message, logLevel, CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        public static void Log(string message, ELogLevel logLevel, string category)
        {
            Log(message, logLevel, category, null);
        }

        public static void Log(string message, ELogLevel logLevel, string category, Exception innerException)
        {
            // The timestamp is taken here with DateTime.Now, in local time, when the caller
            // supplies none.
            Log(message, logLevel, category, innerException, DateTime.Now);
        }

        /// <summary>
        /// Write a log
        /// </summary>
        public static void Log(string message, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime)
        {
            // Entries without format arguments get an empty array, so they reach the log manager
            // with no parameters rather than null.
            Log(message, new Object[] { }, logLevel, category, innerException, messageTime);
        }

        public static void Log(string message, Object[] messageParam)
        {
            Log(message, messageParam, ELogLevel.INFO);
        }

        public static void Log(string message, Object[] messageParam, ELogLevel logLevel)
        {
            Log(message, messageParam, logLevel, CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        public static void Log(string message, Object[] messageParam, ELogLevel logLevel, string category)
        {
            Log(message, messageParam, logLevel, category, null);
        }

        public static void Log(string message, Object[] messageParam, ELogLevel logLevel, string category, Exception innerException)
        {
            Log(message, messageParam, logLevel, category, innerException, DateTime.Now);
        }

        public static void Log(string message, Object[] messageParam, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime)
        {
            // The manager is looked up on each call, so an entry logged while the kernel has no
            // log manager is dropped rather than queued.
            if (KernelMx.GetInstance().GetLogManager() != null)
                KernelMx.GetInstance().GetLogManager().Log(message, messageParam, logLevel, category, innerException, messageTime);
        }

        #endregion
    }
}
