/*
 * Holds one log entry for ILogMessage: the constructor stores text, category, level, inner
 * exception, timestamp and numeric ID, and the getters return them as given, with nothing changing
 * them afterwards.
 */
using System;

namespace CyneBex.Kernel.Logging {
    public class LogMessage : ILogMessage {
        private string m_Message;
        private string m_Category;
        private ELogLevel m_LogLevel;
        private System.Exception m_InnerException;
        /// <summary>
        /// Supplied by the caller, not taken when the object is built.
        /// </summary>
        private DateTime m_MessageTime;
        /// <summary>
        /// The event log target passes this as the event ID; LogManagerMx's string overload sets it
        /// to 0.
        /// </summary>
        private int m_Id;

        public LogMessage(string message, string category, ELogLevel logLevel, System.Exception innerException, DateTime messageTime
            , int id ) {
            m_Message = message;
            m_Category = category;
            m_LogLevel = logLevel;
            m_InnerException = innerException;
            m_MessageTime = messageTime;
            m_Id = id;
        }

        public string GetMessage() { 
            return m_Message; 
        }
        
        public string GetCategory() {
            return m_Category;
        }

        public ELogLevel GetLogLevel() {
            return m_LogLevel;
        }

        public System.Exception GetInnerException() {
            return m_InnerException;
        }

        public DateTime GetMessageTime() {
            return m_MessageTime;
        }

        public int GetMessageID() {
            return m_Id;
        }
    }
}
