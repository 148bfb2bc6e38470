using System;
namespace CyneBex.Kernel.Logging {
    /// <summary>
    /// Common log message interface
    /// </summary>
    public interface ILogMessage {
        /// <summary>
        /// Return message
        /// </summary>
        /// <returns>Message to be logged</returns>
        string GetMessage();

        /// <summary>
        /// Return category
        /// </summary>
        /// <returns>Category that the message belongs to (can be NULL)</returns>
        string GetCategory();

        /// <summary>
        /// Return log level
        /// </summary>
        /// <returns>See CyneBex.Kernel.Logging.ELogLevel</returns>
        ELogLevel GetLogLevel();
        
        /// <summary>
        /// Return inner exception
        /// </summary>
        /// <returns>Only if this message is logged during handling another exception, specify it here (otherwise NULL)</returns>
        System.Exception GetInnerException();

        /// <summary>
        /// Time supplied by the caller, not the time the message was queued or written.
        /// </summary>
        DateTime GetMessageTime();
        /// <summary>
        /// Used as the event ID by the Windows event log target.
        /// </summary>
        int GetMessageID();
    }
}
