using System;

namespace CyneBex.Kernel.Logging.LogTargets {
    /// <summary>
    /// Log target that logs messages to the console
    /// </summary>
    public class LogTargetConsole : ILogTarget {
        /// <summary>
        /// DEBUG by default, so all levels are shown until a threshold is configured.
        /// </summary>
        private ELogLevel m_LogThreshold = ELogLevel.DEBUG;

        /// <summary>
        /// Set the threshold at which messages are logged to console
        /// </summary>
        /// <param name="logThreshold">String corresponding to fields of the ELogLevel enum, e.g. "DEBUG" or "ERROR"</param>
        public void SetLogThreshold(string logThreshold) {
            try {
                // Case-sensitive parse; an invalid value keeps the old threshold.
                m_LogThreshold = (ELogLevel)Enum.Parse(typeof(ELogLevel), logThreshold);
            } catch( Exception except ) {
                // A bad value is reported through the log manager itself and otherwise ignored.
                LogManagerMx.GetInstance().Log("Not able to set log threshold to value '{0}'", new object[] { logThreshold }, ELogLevel.ERROR, CyneBex.Resources.CommonStrings.DEFAULT_LOG_CATEGORY, except, DateTime.Now );
            }
        }

        /// <summary>
        /// See IDisposableMx interface: DoCleanupManagedResources()
        /// </summary>
        protected override void DoCleanupManagedResources() {
        }

        /// <summary>
        /// See IDisposableMx interface: DoCleanupUnmanagedResources()
        /// </summary>
        protected override void DoCleanupUnmanagedResources() {
        }

        /// <summary>
        /// Outputs message into console, using the colors reddish (error), yellow (warning) or gray (debug/other messages).
        /// </summary>
        public override void OnHandleMessage(ILogMessage logMessage) {
            if (logMessage.GetLogLevel() < this.m_LogThreshold) {
                return;
            }

            // The timestamp is written before the color changes, so it keeps the console's
            // original color.
            Console.Write("[" + logMessage.GetMessageTime().ToLongTimeString() + "] ");

            // Save current fore color
            ConsoleColor originalColor = Console.ForegroundColor;
            ConsoleColor fgColor = originalColor;

            string logLevel = ""; 
            switch (logMessage.GetLogLevel()) {
                case ELogLevel.ERROR:
                    fgColor = ConsoleColor.Red;
                    logLevel = "[ERROR] ";
                    break;
                case ELogLevel.WARNING:
                    fgColor = ConsoleColor.Yellow;
                    logLevel = "[WARNING] ";
                    break;
                // INFO gets a color but no level tag, matching the file output.
                case ELogLevel.INFO:
                    fgColor = ConsoleColor.Gray;
                    break;
                case ELogLevel.DEBUG:
                    fgColor = ConsoleColor.Gray;
                    logLevel = "[DEBUG] ";
                    break;
                default:
                    fgColor = ConsoleColor.Gray;
                    logLevel = "[UNKNOWN MESSAGE CODE] ";
                    break;
            }

            Console.ForegroundColor = fgColor;

            if (logMessage.GetCategory() != null && logMessage.GetCategory().Length > 0) {
                Console.Write("[" + logMessage.GetCategory() + "] ");
            }
            Console.WriteLine(logLevel + logMessage.GetMessage());

            // Write optional inner exception
            if (logMessage.GetInnerException() != null) {
                // The separator lines use the original color so they stand out from the colored
                // exception text.
                Console.ForegroundColor = originalColor;
                Console.WriteLine("- Inner Exception -------------------------------------------------------------");
                Console.ForegroundColor = fgColor;

                System.Exception exception = logMessage.GetInnerException();
                while (exception != null) {
                    // Exception messages are chained on one line, ending with "0", e.g. "outer <=
                    // inner <= 0".
                    Console.Write(exception.Message + " <= ");
                    exception = exception.InnerException;
                }
                Console.WriteLine("0");
                Console.ForegroundColor = originalColor;
                Console.WriteLine("-------------------------------------------------------------------------------");
            }

            // Reset fore color to original color
            Console.ForegroundColor = originalColor;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Start() {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Stop() {
        }
    }
}
