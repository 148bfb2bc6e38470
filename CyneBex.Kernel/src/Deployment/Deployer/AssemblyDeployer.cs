/*
 * Lets assemblies be deployed by file suffix: Start registers this deployer with the deployment
 * manager under "500:.dll", and Stop unregisters the same string. For each matching file, Deploy
 * loads it into the descriptor's app domain. Undeploy does nothing, and IsIsolated returns false.
 * SetDeploymentManager and SetLogger must be called before Start and Deploy, because both fields
 * are used without null checks.
 */
using System;

using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Service;
using CyneBex.Resources;

namespace CyneBex.Kernel.Deployment.Deployer {
    internal class AssemblyDeployer :
        IDisposableMx,
        IDeployer,
        IService,
        IAssemblyDeployer {
        /// <summary>
        /// Format is "order:suffix". Order 500 sorts before the interceptor deployer's 550. Set any
        /// new value before Start, because Stop unregisters whatever string the field holds then.
        /// </summary>
        private string m_TargetFileExtension = "500:.dll";

        private IDeploymentManager m_DeploymentManager;
        private ILogger m_Logger;

        public void Create() {
        }

        public void Start() {
            m_DeploymentManager.RegisterDeployer(m_TargetFileExtension, this);
        }

        public void Stop() {
            m_DeploymentManager.UnregisterDeployer(m_TargetFileExtension);
        }

        public void Destroy() {
        }

        #region IDeployer

        public void SetTargetFileExtension(string targetFileExtension) {
            m_TargetFileExtension = targetFileExtension;
        }

        public string GetTargetFileExtension() {
            return m_TargetFileExtension;
        }

        public void SetDeploymentManager(IDeploymentManager deploymentManager) {
            m_DeploymentManager = deploymentManager;
        }

        public void SetLogger(ILogger logger) {
            this.m_Logger = logger;
        }

        public bool IsIsolated() {
            return false;
        }

        /// <summary>
        /// A load failure is logged with the file's full path and reported as false rather than
        /// thrown.
        /// </summary>
        public bool Deploy(IDeploymentDescriptor deploymentDescriptor) {
            try {
                deploymentDescriptor.GetAppDomain().LoadAssembly(deploymentDescriptor.GetFileInfo());
            } catch (Exception e) {
                m_Logger.Log(
                    "An exception occured while deploying the assembly '{0}'.",
                    new object[] { deploymentDescriptor.GetFileInfo().FullName },
                    ELogLevel.ERROR,
                    CommonStrings.DEFAULT_LOG_CATEGORY,
                    e);
                return false;
            }
            return true;
        }

        public void Undeploy(IDeploymentDescriptor deploymentDescriptor) {

        }

        #endregion IDeployer

        #region DISPOSABLE MEMBERS

        #region MANAGED

        protected override void DoCleanupManagedResources() {

		}

		#endregion MANAGED

		#region UNMANAGED

		protected override void DoCleanupUnmanagedResources() {

		}

		#endregion UNMANAGED

        #endregion DISPOSABLE MEMBERS
    }
}
