using System.Collections.Generic;
using System.Threading;

namespace CyneBex.Kernel.Logging {
    class LogMessageHandlerMx : ISingletonMx<LogMessageHandlerMx> {

        /// <summary>
        /// Read by the logging thread without a lock; cleared only in DoCleanupManagedResources.
        /// </summary>
        private bool m_DoBroadcastMessages = true;
        private Queue<ILogMessage> m_QueuedMessages;
        private Thread m_LoggingThread;
        
        /// <summary>
        /// Constructor. 
        /// </summary>
        public LogMessageHandlerMx() {
            m_QueuedMessages = new Queue<ILogMessage>();

            m_LoggingThread = new Thread(new ThreadStart(BroadcastLogMessages));
            // The thread is not a background thread, so the process keeps running until this
            // handler is disposed.
            m_LoggingThread.Start();
        }

        /// <summary>
        /// Broadcasts all log messages which are in the queue to all log targets of type ILogTarget which are registered at the registry.
        /// This method is intended to run as an own thread.
        /// </summary>
        private void BroadcastLogMessages() {
            while (m_DoBroadcastMessages == true) {
                /* Foreach queued message ... */
                while ( m_QueuedMessages.Count > 0 ) {
                    /* Retrieve all log targets to broadcast to */
                    ILogTarget[] logTargets = LogTargetRegistryMx.GetInstance().GetAllObjects();
                    // With no registered targets the messages stay queued and are delivered
                    // once a target exists.
                    if (logTargets.Length == 0)
                        break;
                    // Each message is delivered to every target before the next one is taken,
                    // which keeps order across targets. The queue is locked only to take the
                    // message, so callers never wait for a slow target.
                    ILogMessage logMessage;
                    lock (m_QueuedMessages) {
                        logMessage = m_QueuedMessages.Dequeue();
                    }
                   
                    /* Foreach log target ... */
                    for( int i = 0; i < logTargets.Length; i++ ) {
                        ILogTarget logTarget = logTargets[i];

                        /* ... broadcast queued log messages! */
                        logTarget.OnHandleMessage( logMessage );
                    }
                }
                // Messages are delivered at most about every 100 ms, so output lags behind the
                // calls that produce it.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Cleans up all managed resources
        /// </summary>
        protected override void DoCleanupManagedResources() {
            /* See whether to process the queued messages! */
            while (m_QueuedMessages.Count > 0 && LogTargetRegistryMx.GetInstance().HasObjects()) {
                // Waits until the thread has delivered everything; with no target registered,
                // the queued messages are dropped.
                Thread.Sleep(10);
            }
            m_DoBroadcastMessages = false;
            // The thread has ended before the queue goes away.
            m_LoggingThread.Join();

            /* No more messages left to log --> Cleanup! */
            lock (m_QueuedMessages) {
                m_QueuedMessages.Clear();
                // Setting the queue to null makes later Log calls no-ops.
                m_QueuedMessages = null;
            }
        }

        /// <summary>
        /// Cleans up all unmanaged resources
        /// </summary>
        protected override void DoCleanupUnmanagedResources() {
        }

        /// <summary>
        /// Adds a log message to the message queue. Later, the queue is broadcasted to all log targets, see BroadcastLogMessages().
        /// </summary>
        /// <param name="logMessage">Logmessage to log</param>
        public void Log(ILogMessage logMessage) {
            /* Add log message to buffer queue, where it is broadcasted shortly. 
                * This is not done immediatly, since some log targets can take up to several seconds to finish and
                * this would enforce the code which writes log messages to wait until all targets are logged.
                * This is important, because LogManagerMx.Log() which adds a new log message is designed to be called
                * very frequently and pauses of the main program are not accepted. */
            // The field is read once, so a disposal meanwhile only drops this message.
            Queue<ILogMessage> queuedMessages = m_QueuedMessages;
            if (queuedMessages == null) {
                // After disposal messages are dropped.
                return;
            }

            // The logging thread holds the lock only to take a message, so callers do not
            // wait on slow targets.
            lock (queuedMessages) {
                queuedMessages.Enqueue(logMessage);
            }
        }
    }
}
