using System;
using System.Diagnostics;
using System.Text;

namespace CyneBex.Kernel.Logging.LogTargets {
    /// <summary>
    /// This log target logs messages to the windows event log.
    /// (For internal use only!)
    /// </summary>
    class LogTargetWindowsEventLog : ILogTarget {
        private ELogLevel m_LogThreshold;
        private EventLog m_EventLog;

        /// <summary>
        /// Convert our own LogLevel enum to the EventLogEntryType of the windows event log
        /// </summary>
        /// <param name="logLevel">CyneBex.Kernel.Logging.ELogLevel</param>
        /// <returns>System.Diagnostics.EventLogEntryType</returns>
        private EventLogEntryType ConvertLogLevel(ELogLevel logLevel) {
            // The event log has no debug type, so DEBUG and INFO both map to Information.
            switch( logLevel ) {
                case ELogLevel.INFO:
                case ELogLevel.DEBUG:
                    return EventLogEntryType.Information;
                case ELogLevel.WARNING:
                    return EventLogEntryType.Warning;
                case ELogLevel.ERROR:
                    return EventLogEntryType.Error;
            }
            // Any level outside the four known values is written as Information.
            return EventLogEntryType.Information;
        }
        
        /// <summary>
        /// Set the threshold that this log target gets triggered
        /// </summary>
        /// <param name="logThreshold">String corresponding to ELogLevel</param>
        public void SetLogThreshold(string logThreshold) {
            try {
                // An unparseable value keeps the field's default, the lowest-valued ELogLevel.
                m_LogThreshold = (ELogLevel)Enum.Parse(typeof(ELogLevel), logThreshold);
            } catch( Exception except ) {
                // A bad value is reported through the log manager itself and otherwise ignored.
                LogManagerMx.GetInstance().Log("Not able to set log threshold to value '{0}'", new object[] { logThreshold }, ELogLevel.ERROR, CyneBex.Resources.CommonStrings.DEFAULT_LOG_CATEGORY, except, DateTime.Now );
            }
        }


        /// <summary>
        /// Prepare the log target for writing log messages
        /// </summary>
        public override void Start() {
            // Start must run before any message is handled; OnHandleMessage uses this instance
            // without a null check.
            m_EventLog = new System.Diagnostics.EventLog("Application");
        }

        /// <summary>
        /// Stop the log target from writing log messages
        /// </summary>
        public override void Stop() {
            // Calling Stop twice, or before Start, throws because the field is null.
            m_EventLog.Close();
            m_EventLog = null;
        }

        /// <summary>
        /// Logs messages to the windows event log.
        /// </summary>
        public override void OnHandleMessage( ILogMessage logMessage ) {
            if( logMessage.GetLogLevel() < m_LogThreshold ) {
                return;
            }
           
            // Creating an event source needs administrative rights; the check runs for every
            // message that passes the threshold.
            if( !System.Diagnostics.EventLog.SourceExists("CyneBex") ) {
                System.Diagnostics.EventLog.CreateEventSource("CyneBex", "Application");
            }

            m_EventLog.Source = "CyneBex";

            StringBuilder sb = new StringBuilder();

            if( logMessage.GetCategory() != null && logMessage.GetCategory().Length > 0 ) {
                sb.Append("[CAT: " + logMessage.GetCategory() + "] ");
            }
            sb.Append(logMessage.GetMessage() + Environment.NewLine);
            
            if( logMessage.GetInnerException() != null ) {
                sb.Append("- Inner Exception -------------------------------------------------------------" + Environment.NewLine);

                System.Exception exception = logMessage.GetInnerException();
                while( exception != null ) {
                    sb.Append(exception.Message + " <= ");
                    exception = exception.InnerException;
                }
                sb.Append("0" + Environment.NewLine);
                sb.Append("-------------------------------------------------------------------------------" + Environment.NewLine);
            }

            // The message ID becomes the event ID; messages built by LogManagerMx.Log always use
            // 0.
            m_EventLog.WriteEntry( sb.ToString(), ConvertLogLevel(logMessage.GetLogLevel()), logMessage.GetMessageID() ); 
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
    }
}
