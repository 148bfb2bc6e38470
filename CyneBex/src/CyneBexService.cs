/*
 * Runs the kernel as a Windows service. OnStart builds the log manager from the service logging
 * configuration and then the kernel with the configured name. OnStop disposes the kernel first and
 * then the log manager. Both steps catch any exception and append its text to an error-log file in
 * the current directory instead of rethrowing it. The two fields are the only state shared between
 * start and stop, and a restart first tears down whatever an earlier start left behind.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;

using CyneBex.Kernel;
using CyneBex.Kernel.Logging;


namespace CyneBex
{
    internal class CyneBexService : ServiceBase
    {
        #region [Instance | Private] Members

        private static string LOGGING_CONFIGURATION_FILENAME = "cynebex.logging.service.xml";
        private static string LOGGING_UNHANDLED_EXCEPTION_FILENAME = "briladex.service.errorlog";

        #endregion

        #region Z [Instance | Private] Fields

        private LogManagerMx m_LogManager;
        private KernelMx     m_Kernel;

        private string       m_ConfigurationName;

        #endregion

        #region [Instance] Constructors

        public CyneBexService(string configurationName)
        {
            m_ConfigurationName = configurationName;
        }

        #endregion

        #region Z [Instance | Private] Run handling - Logic

        /// <summary>
        /// Loads kernel
        /// </summary>
        private void DoStart()
        {
            try
            {
                m_LogManager = LogManagerMx.GetInstance();
                m_LogManager.LoadConfiguration(LOGGING_CONFIGURATION_FILENAME);

                // The kernel receives the log manager, so the logging configuration must be loaded
                // first. If this constructor throws, m_LogManager stays set and a later DoStop
                // disposes it.
                m_Kernel = new KernelMx(m_LogManager, m_ConfigurationName);
            }
            catch(Exception exception)
            {
                FileStream fileStream;

                // FileMode.Append creates the file if it is missing and writes at its end, so
                // failures from every start and stop accumulate in one file.
                fileStream = File.Open(LOGGING_UNHANDLED_EXCEPTION_FILENAME, FileMode.Append);
                ASCIIEncoding ascii = new ASCIIEncoding();
                byte[] bytes = ascii.GetBytes(exception.ToString());
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Shuts down kernel
        /// </summary>
        private void DoStop()
        {
            try
            {
                // Disposal runs in the reverse order of creation, so the kernel goes before the
                // log manager it was given.
                if (m_Kernel != null)     m_Kernel.Dispose();
                if (m_LogManager != null) m_LogManager.Dispose();
            }
            catch (Exception exception)
            {
                FileStream fileStream;

                fileStream = File.Open(LOGGING_UNHANDLED_EXCEPTION_FILENAME, FileMode.Append);
                ASCIIEncoding ascii = new ASCIIEncoding();
                byte [] bytes = ascii.GetBytes(exception.ToString());
                fileStream.Write(bytes, 0, bytes.Length);            
                fileStream.Close();
            }

            // Both fields are cleared even when a dispose threw, so later calls do not dispose the
            // same objects again.
            m_Kernel     = null;
            m_LogManager = null;
        }

        protected override void OnStart (string [] args)
        {
            // A kernel or log manager left over from an earlier start is disposed before new ones
            // are built.
            if(m_LogManager != null || m_Kernel != null) DoStop();
            DoStart();
        }

        protected override void OnStop ()
        {
            DoStop();
        }

        #endregion
    }
}
