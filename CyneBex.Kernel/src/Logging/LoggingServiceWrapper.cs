/*
 * Adapts the static Logger to the ILogger interface. Each overload forwards to a fuller one,
 * filling in any missing argument: the default log category, NOTICE level for parameterized
 * messages, a null exception and DateTime.Now at the time of the call. The message-only overload
 * is the exception, since it passes straight to Logger.Log(message) and leaves all defaults to
 * Logger.
 */
using System;

using CyneBex.Resources;

namespace CyneBex.Kernel.Logging {
    internal class LoggingServiceWrapper :
        ILogger {
        public void Log(string message) {
            Logger.Log(message);
        }

        public void Log(string message, ELogLevel logLevel) {
            Logger.Log(message, logLevel, CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        public void Log(string message, ELogLevel logLevel, string category) {
            Logger.Log(message, logLevel, category, null);
        }

        public void Log(string message, ELogLevel logLevel, string category, Exception innerException) {
            Logger.Log(message, logLevel, category, innerException, DateTime.Now);
        }

        public void Log(string message, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime) {
            // Overloads without parameters end here and pass an empty parameter array, so both
            // families reach the same six-argument Logger.Log.
            Logger.Log(message, new object[] { }, logLevel, category, innerException, messageTime);
        }

        public void Log(string message, object[] messageParam) {
            // A parameterized message logged without a level is logged at NOTICE.
            Logger.Log(message, messageParam, ELogLevel.NOTICE);
        }

        public void Log(string message, object[] messageParam, ELogLevel logLevel) {
            Logger.Log(message, messageParam, logLevel, CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        public void Log(string message, object[] messageParam, ELogLevel logLevel, string category) {
            Logger.Log(message, messageParam, logLevel, category, null);
        }

        public void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException) {
            Logger.Log(message, messageParam, logLevel, category, innerException, DateTime.Now);
        }

        public void Log(string message, object[] messageParam, ELogLevel logLevel, string category, Exception innerException, DateTime messageTime) {
            Logger.Log(message, messageParam, logLevel, category, innerException, messageTime);
        }
    }
}
