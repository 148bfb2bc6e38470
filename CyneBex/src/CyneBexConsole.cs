using System;
using CyneBex.Kernel;
using CyneBex.Kernel.Logging;

namespace CyneBex
{
    /// <summary>
    /// Console host: loads logging and the kernel, then blocks on a polling loop until a Win32
    /// console control signal clears the running flag.
    /// </summary>
    internal class CyneBexConsole
    {
        #region Interface of NDP library

        /// <summary>
        /// Values mirror the Win32 console control codes; 3 and 4 are unused by Windows, so the
        /// gaps are intentional.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }


        /// <summary>
        /// Signature must match what SetConsoleCtrlHandler expects: return true to mark the signal
        /// handled, false to pass it on.
        /// </summary>
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

       /// <summary>
        /// A hook into the Win32 API to enable us to get the console close event  
        /// </summary>
        /// <param name="Handler">The function we want the api to call when the console close event occurs</param>
        /// <param name="Add">true to add, false to cancel</param>
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        #endregion


        public CyneBexConsole(string configurationName)
        {
            m_ConfigurationName = configurationName;
        }

        #region Z [INSTANCE | PRIVATE] Members

        private static string      LOGGING_CONFIGURATION_FILENAME = "cynebex.logging.console.xml";

        #endregion

        #region Z [INSTANCE | PRIVATE] Fields

        /// <summary>
        /// Static because the native callback is static; it is written on the handler thread and
        /// polled by the main thread.
        /// </summary>
        private static bool        m_IsRunning = true;

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable; a
        /// collected delegate would crash when Windows calls it back.
        /// </summary>
        private static HandlerRoutine m_HandlerRoutine;

        /// <summary>
        /// Set once the kernel and log manager are disposed; the handler of a close, logoff or
        /// shutdown event waits for it.
        /// </summary>
        private static System.Threading.ManualResetEvent m_IsShutDown = new System.Threading.ManualResetEvent(false);

        private string             m_ConfigurationName;

        #endregion

        #region Main run handling - logic

        /// <summary>
        /// Loads kernel
        /// </summary>
        /// <returns>Exit-Code</returns>
        public int Run()
        {
            Console.ForegroundColor = ConsoleColor.Gray;

            Console.WriteLine(KernelMx.GetLogHeader());
            
            LogManagerMx logManager = null;
            KernelMx     kernel     = null;

            try
            {
                logManager = LogManagerMx.GetInstance();
                logManager.LoadConfiguration(LOGGING_CONFIGURATION_FILENAME);

                kernel = new KernelMx(logManager, m_ConfigurationName);

                m_HandlerRoutine = new HandlerRoutine(CyneBexConsole.WindowsEventHandlerRoutine);
                // Registered only after the kernel is built, so a signal during startup uses
                // default handling and ends the process without disposing anything.
                SetConsoleCtrlHandler(m_HandlerRoutine, true);
                // Polls every 100 ms rather than waiting on an event, so shutdown may lag a signal
                // by up to that interval.
                while(m_IsRunning)
                {
                    System.Threading.Thread.Sleep(100);
                }

            }
            catch (Exception e)
            {
                // Returning -1 here still runs the finally block, so kernel and log manager are
                // disposed on failure too.
                PrintException(e);
                return (-1);
            }
            finally
            {
                try
                {
                    // Kernel is disposed before the log manager so it can still log while shutting
                    // down.
                    if(kernel != null)     kernel.Dispose();
                    if(logManager != null) logManager.Dispose();
                }
                catch (Exception e)
                {
                    PrintException(e);   
                }
                kernel     = null;
                logManager = null;
                m_IsShutDown.Set();
            }

            return 0;
        }

        /// <summary>
        /// Callback handler for win32 API
        /// </summary>
        /// <param name="CtrlType">Type of incoming signal</param>
        /// <returns>Denoting if the signal was recognized (true) or not (false)</returns>
        private static bool WindowsEventHandlerRoutine(CtrlTypes CtrlType) 
        {
            // Every control type is treated as a close request, including Ctrl+C and logoff.
            Console.WriteLine("Detected close event. Invoking server shutdown ...");

            m_IsRunning = false;

            // Windows ends the process as soon as the handler returns from a close, logoff or
            // shutdown event, so the handler waits until the shutdown is done.
            if (CtrlType >= CtrlTypes.CTRL_CLOSE_EVENT)
            {
                m_IsShutDown.WaitOne();
            }

            return true;
        }

        #endregion

        #region Exception handling

        private static void PrintException(Exception e)
        {
            Console.WriteLine("- Unhandled Exception ---------------------------------------------------------");
            Console.WriteLine("An unhandled exception occured while running the BrilaDex microkernel:");
            Console.WriteLine();
            Console.WriteLine("Message:");
            Console.WriteLine(e.Message);
            Console.WriteLine();
            Console.WriteLine("Exception stack:");
            // Walks only the inner exceptions, printing each message followed by " <= "; the
            // trailing "0" terminates the chain. For two inner exceptions: "A <= B <= 0".
            for(Exception currentCause = e.InnerException; currentCause != null; currentCause = currentCause.InnerException)
            {
                Console.Write(currentCause.Message + " <= ");
            }
            Console.WriteLine("0");
            Console.WriteLine();
            Console.WriteLine("Stack trace:");
            Console.WriteLine(e.StackTrace);
            Console.WriteLine("-------------------------------------------------------------------------------");
        }

        #endregion
    }
}
