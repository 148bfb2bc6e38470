namespace CyneBex.Kernel.Logging {
    /// <summary>
    /// Interface for log targets
    /// </summary>
    public abstract class ILogTarget : IDisposableMx {
        /// <summary>
        /// Prepare the log target for writing log messages
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stop the log target from writing log messages
        /// </summary>
        public abstract void Stop();
        
        /// <summary>
        /// Logs the message
        /// </summary>
        public abstract void OnHandleMessage(ILogMessage logMessage);
    }
}
