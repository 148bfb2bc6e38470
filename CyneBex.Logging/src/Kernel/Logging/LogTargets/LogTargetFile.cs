using System;
using System.IO;
using System.Text;
using CyneBex.Resources;

namespace CyneBex.Kernel.Logging.LogTargets {
    /// <summary>
    /// Log target that logs messages to a file.
    /// </summary>
    public class LogTargetFile : ILogTarget {
        /// <summary>
        /// Default file name, relative to the process working directory unless replaced through
        /// SetLogFilename before Start.
        /// </summary>
        private static string DEFAULT_LOGFILE_FILENAME = "cynebex.log";
        private string m_LogFilename = DEFAULT_LOGFILE_FILENAME;
        /// <summary>
        /// DEBUG by default, so every level at or above DEBUG is written until a threshold is
        /// configured.
        /// </summary>
        private ELogLevel m_LogThreshold = ELogLevel.DEBUG;
        private FileStream m_LogFilestream;
        private ASCIIEncoding m_AsciiEncoding;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogTargetFile() {
            // ASCII encoding turns any non-ASCII character in a message into a question mark in
            // the file.
            m_AsciiEncoding = new ASCIIEncoding();
        }

        /// <summary>
        /// Set file name of log file
        /// </summary>
        /// <param name="logFilename">File name of log file</param>
        public void SetLogFilename(string logFilename) {
            m_LogFilename = logFilename;
        }
        
        /// <summary>
        /// Set the threshold that this log target gets triggered
        /// </summary>
        /// <param name="logThreshold">String corresponding to ELogLevel</param>
        public void SetLogThreshold(string logThreshold) {
            try {
               // Enum.Parse is case-sensitive here, so "debug" fails and the previous threshold
               // stays in place.
               m_LogThreshold = (ELogLevel)Enum.Parse( typeof(ELogLevel), logThreshold );
            } catch( Exception except ) {
               // A bad value is reported through the log manager itself and otherwise ignored.
               LogManagerMx.GetInstance().Log("Not able to set log threshold to value '{0}'", new object[] { logThreshold }, ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY, except, DateTime.Now );
            }
        }
        
        /// <summary>
        /// Creates (if it exists, it opens) a stream to handle the log file.
        /// </summary>
        public override void Start() {
            try {
                // Append creates the file or seeks to its end, so each start adds to an existing
                // file's content. FileShare.Read lets other readers view the file while it is open.
                m_LogFilestream = File.Open(m_LogFilename, FileMode.Append, FileAccess.Write, FileShare.Read);
            } catch( Exception except ) {
               // On failure the stream stays null and OnHandleMessage drops every message from
               // then on.
               LogManagerMx.GetInstance().Log("Not able to create log file '{0}'", new object[] { m_LogFilename }, ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY, except, DateTime.Now );
            }
        }
        
        /// <summary>
        /// Closes the log file. So, it must no longer be used.
        /// </summary>
        public override void Stop() {
            if( m_LogFilestream != null ) {
                m_LogFilestream.Close();
            }
        }
        
       /// <summary>
       /// Outputs message to a file
       /// </summary>
       public override void OnHandleMessage( ILogMessage logMessage ) {
            // Messages are silently dropped when Start failed or was never called.
            if( m_LogFilestream == null || logMessage.GetLogLevel() < this.m_LogThreshold ) {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("[" + logMessage.GetMessageTime().ToLongTimeString() + "] ");
            string logLevel = "";
            switch( logMessage.GetLogLevel() ) {
                case ELogLevel.ERROR:
                    logLevel = "[ERROR] ";
                    break;
                case ELogLevel.WARNING:
                    logLevel = "[WARNING] ";
                    break;
                case ELogLevel.DEBUG:
                    logLevel = "[DEBUG] ";
                    break;
                case ELogLevel.INFO:
                    // INFO messages carry no level tag, so a line without a tag is an INFO line.
                    break;
                default:
                    logLevel = "[UNKNOWN MESSAGE CODE] ";
                    break;
            }
            
            if( logMessage.GetCategory() != null && logMessage.GetCategory().Length > 0 ) {
                sb.Append("[CAT: " + logMessage.GetCategory() + "] ");
            }
            sb.Append(logLevel + logMessage.GetMessage() + Environment.NewLine);

            if( logMessage.GetInnerException() != null ) {
                sb.Append("- Inner Exception -------------------------------------------------------------" + Environment.NewLine);

                System.Exception exception = logMessage.GetInnerException();
                while( exception != null ) {
                    sb.Append(exception.Message + " <= ");
                    exception = exception.InnerException;
                }
                // The trailing "0" ends the exception chain, e.g. "outer <= inner <= 0".
                sb.Append("0" + Environment.NewLine);
                sb.Append("-------------------------------------------------------------------------------" + Environment.NewLine);
            }
            byte[] dataBytes = m_AsciiEncoding.GetBytes(sb.ToString() );
            // Flushed at once, so the file shows each message while the target is open.
            m_LogFilestream.Write(dataBytes, 0, dataBytes.Length );
            m_LogFilestream.Flush();
        }

        /// <summary>
        /// See IDisposableMx interface: DoCleanupManagedResources()
        /// </summary>
        protected override void DoCleanupManagedResources() {
            // The stream is not closed here; Stop must run first to release the file.
            m_AsciiEncoding = null;
        }
        
        /// <summary>
        /// See IDisposableMx interface: DoCleanupUnmanagedResources()
        /// </summary>
        protected override void DoCleanupUnmanagedResources() {
        }
    }
}
