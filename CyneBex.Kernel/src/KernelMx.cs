using System;
using System.Security.Cryptography;
using System.Resources;

using CyneBex;
using CyneBex.Resources;

using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Configuration;
using CyneBex.Kernel.Deployment;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Service;

namespace CyneBex.Kernel {
	/// <summary>
	///	The unified kernel os CyneBex
	/// </summary>
	public class KernelMx : ISingletonMx<KernelMx> {
        private ILogManager m_LogManager;

        #region OBJECT INITIALIZATION

        /// <summary>
        /// "Kernel" Object constructor
        /// </summary>
        /// <remarks>
        /// Constructor for the "Kernel" of the CyneBex.  The singleton instance
        /// is created during this constructor automatically and the rest of the
        /// resources are initialized as well.
        /// </remarks>
		public KernelMx() : this(null, CommonStrings.DEFAULT_CONFIGURATION_NAME, CommonStrings.DEFAULT_PROPERTIES_FILENAME) {
        }

        /// <summary>
        /// "Kernel" Object constructor using log manager
        /// </summary>
        /// <remarks>
        /// Constructor for the "Kernel" of the CyneBex.  The singleton instance
        /// is created during this constructor automatically and the rest of the
        /// resources are initialized as well.
        /// </remarks>
        public KernelMx(ILogManager logManager) : this(logManager, CommonStrings.DEFAULT_CONFIGURATION_NAME, CommonStrings.DEFAULT_PROPERTIES_FILENAME) { }
        
        /// <summary>
        /// "Kernel" Object constructor
        /// </summary>
        /// <remarks>
        /// Instantiate the "Kernel" of the CyneBex.  The singleton instance
        /// is created during this constructor automatically and the rest of the
        /// resources are initialized as well.
        /// </remarks>
        /// <param name="logManager">the log manager used</param>
		/// <param name="configurationName">configuration name from properties file</param>
		public KernelMx(ILogManager logManager, string configurationName) : this(logManager, configurationName, CommonStrings.DEFAULT_PROPERTIES_FILENAME) { }

        /// <summary>
        /// Sets the singleton first, so that the subsystems built below can reach the kernel and
        /// its log manager. The log manager may be null.
        /// </summary>
        public KernelMx(ILogManager logManager, string configurationName, string propertiesFilename) {
            DateTime startTime = DateTime.Now;

			m_Instance = this;
			m_LogManager = logManager;
            Logger.Log("Initializing microkernel subsystems", ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            
            // A null or empty configuration name falls back to the default. The properties file
            // name gets no such fallback.
            if (string.IsNullOrEmpty(configurationName)) configurationName = CommonStrings.DEFAULT_CONFIGURATION_NAME;
			// Configuration is loaded before any subsystem is built, so each one can read its
			// settings when it is created.
			ConfigurationMx.GetInstance().LoadFile(propertiesFilename, configurationName);

            // These calls only create the managers. Deployment starts only after all three exist,
            // because deploying a file uses application domains and services.
            DeploymentManagerMx.GetInstance() ;
            AppDomainManagerMx.GetInstance();
			ServiceManagerMx.GetInstance();

			Logger.Log("Start microkernel subsystems", ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            DeploymentManagerMx.GetInstance().Start();

            TimeSpan delta;
            DateTime now = DateTime.Now;
            // The log shows minutes, seconds and milliseconds only. Whole hours are dropped, and
            // 0.25 s shows as 00:00.250.
            delta = now.Subtract(startTime);

            Logger.Log(
                "Startup of CyneBex microkernel finished in {0}:{1}.{2}.",
                new object[] {
                    delta.Minutes.ToString("D2"),
                    delta.Seconds.ToString("D2"),
                    delta.Milliseconds.ToString("D3") },
                ELogLevel.NOTICE,
                CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        /// <summary>
        /// Shutdown runs in reverse. Deployment stops first so nothing new is deployed, and
        /// configuration is disposed last because the others may still read it.
        /// </summary>
        protected override void DoCleanupManagedResources() {
            Logger.Log("Stop microkernel subsystems", ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            DeploymentManagerMx.GetInstance().Stop();

            Logger.Log("Disposing microkernel subsystems", ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            DeploymentManagerMx.GetInstance().Dispose();
            AppDomainManagerMx.GetInstance().Dispose();
            ServiceManagerMx.GetInstance().Dispose();
            ConfigurationMx.GetInstance().Dispose();

            Logger.Log("Shutdown of microkernel completed.");
        }

        protected override void DoCleanupUnmanagedResources() {
        }

        #endregion OBJECT INITIALIZATION

        public static string GetLogHeader() {
            return CommonStrings.CONSOLE_HEADER;
        }

        public ILogManager GetLogManager() {
            return m_LogManager;
        }
	}
}
