/*
 * Turns "-interceptor.xml" files into interceptors. Deploy reads each file into the OM classes
 * and, for each interceptor element, creates and configures an interceptor through the
 * InterceptorManagerMx singleton. It records the names under the file's full path in
 * m_DeployedInterceptors. Undeploy destroys the names recorded for one path, and Destroy does this
 * for every path still recorded. Create must run before Deploy, Undeploy or Destroy, because it
 * builds the dictionary that Destroy later sets to null. Messages go through the static Logger,
 * not m_Logger.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Service;
using CyneBex.Resources;

using OM = CyneBex.Kernel.Aop.OM;

namespace CyneBex.Kernel.Deployment.Deployer {
    internal class InterceptorDeployer :
        IDisposableMx,
        IDeployer,
        IService,
        IInterceptorDeployer {
        /// <summary>
        /// With order 550 this suffix ranks after ".dll" (500), so the assemblies that hold the
        /// interceptor classes are deployed first.
        /// </summary>
        private string m_TargetFileExtension = "550:-interceptor.xml";

        private IDeploymentManager m_DeploymentManager;
        private ILogger m_Logger;
        /// <summary>
        /// Key is a file's FullName; value is the interceptor names created from that file, in
        /// creation order.
        /// </summary>
        private Dictionary<string, List<string>> m_DeployedInterceptors;

        /// <summary>
        /// Each name is torn down with DestroyInterceptor and then Destroy. An exception for one
        /// name is logged and the loop goes on, so later names are still removed.
        /// </summary>
        private void UndeployInterceptorList(List<string> interceptorList) {
            foreach (string interceptorName in interceptorList) {
                Logger.Log(
                    "Undeploying interceptor '{0}'.",
                    new object[] { interceptorName },
                    ELogLevel.NOTICE,
                    CommonStrings.DEFAULT_LOG_CATEGORY);

                try {
                    InterceptorManagerMx.GetInstance().DestroyInterceptor(interceptorName);
                    InterceptorManagerMx.GetInstance().Destroy(interceptorName);
                } catch (Exception e) {
                    Logger.Log(
                        "An exception occured while undeploying the interceptor '{0}'.",
                        new object[] { interceptorName },
                        ELogLevel.ERROR,
                        CommonStrings.DEFAULT_LOG_CATEGORY,
                        e);
                }
            }
        }

        public void Create() {
            m_DeployedInterceptors = new Dictionary<string, List<string>>();
        }

        public void Start() {
            m_DeploymentManager.RegisterDeployer(m_TargetFileExtension, this);
        }

        public void Stop() {
            m_DeploymentManager.UnregisterDeployer(m_TargetFileExtension);
        }

        /// <summary>
        /// After this the dictionary is null, so Deploy or Undeploy needs Create to run again
        /// first.
        /// </summary>
        public void Destroy() {
            foreach (KeyValuePair<string, List<string>> kvp in m_DeployedInterceptors) {
                UndeployInterceptorList(kvp.Value);
            }
            m_DeployedInterceptors.Clear();
            m_DeployedInterceptors = null;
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

        public bool Deploy(IDeploymentDescriptor deploymentDescriptor) {
            // A descriptor with no file is treated as already deployed.
            if (deploymentDescriptor.GetFileInfo() == null) return true;

            // The expected shape is a root configuration element holding interceptor elements.
            // Each has name, class, assembly-version and search-kernel-scope attributes, plus
            // optional class-filters and method-filters lists.
            OM.configuration interceptions = null;
            StreamReader sr = null;
            XmlSerializer serializer = null;

            try {
                sr = new System.IO.StreamReader(deploymentDescriptor.GetFileInfo().FullName);
                serializer = new XmlSerializer(typeof(OM.configuration));
                interceptions = (OM.configuration)serializer.Deserialize(sr);
                sr.Close();
                sr = null;
            } catch (Exception e) {
                // When reading fails, the reader is closed, the error is logged and false is
                // returned, and no interceptor has been created.
                if (sr != null) sr.Close();
                Logger.Log(
                    "An exception occured while reading the CyneBex interceptor configuration file '{0}'.", 
                    new object[] { deploymentDescriptor.GetFileInfo().FullName },
                    ELogLevel.ERROR,
                    CommonStrings.DEFAULT_LOG_CATEGORY,
                    e);
                return false;
            }

            // A file with no interceptor element succeeds without an entry in the dictionary, so
            // Undeploy later has nothing to remove for it.
            if (interceptions.interceptor == null) return true;

            // Stored before any interceptor is created, and each one is added as soon as it is
            // registered, so when a later one fails, undeploying the file still removes the
            // earlier ones. Redeploying the same path replaces its list.
            List<string> interceptorList = new List<string>();
            m_DeployedInterceptors[deploymentDescriptor.GetFileInfo().FullName] = interceptorList;
            foreach (OM.interceptor interception in interceptions.interceptor) {
                Logger.Log(
                  "Deploying interceptor '{0}'.",
                  new object[] { interception.name },
                  ELogLevel.NOTICE,
                  CommonStrings.DEFAULT_LOG_CATEGORY);

                // Exceptions from here on are not caught in this method, so they reach the caller.
                // Interceptors already created, and the name added just below, stay recorded.
                InterceptorMx interceptor = InterceptorManagerMx.GetInstance().Create(interception.name);
                interceptorList.Add(interception.name);

                interceptor.SetInterceptorName(interception.name);
                interceptor.SetClazz(interception.@class);
                interceptor.SetTargetAppDomain(deploymentDescriptor.GetAppDomain());
                // A missing or empty assembly-version skips the setter, leaving the interceptor's
                // own default.
                if ((interception.assemblyversion != null) && (!interception.assemblyversion.Equals(string.Empty))) {
                    interceptor.SetAssemblyVersion(interception.assemblyversion);
                }
                // A missing attribute deserializes as false. The Specified flag is not consulted.
                interceptor.SetSearchKernelScope(interception.searchkernelscope);

                if (interception.classfilters != null) {
                    foreach (OM.classfilter classfilter in interception.classfilters) {
                        interceptor.AddClassFilter(classfilter.classpattern, classfilter.assemblyversion);
                    }
                }
                if (interception.methodfilters != null) {
                    foreach (OM.methodfilter methodfilter in interception.methodfilters) {
                        interceptor.AddMethodFilter(methodfilter.methodpattern);
                    }
                }
                // Called only after the name, class, app domain, version and all filters are set.
                InterceptorManagerMx.GetInstance().CreateInterceptor(interception.name);
            }

            return true;
        }

        /// <summary>
        /// The lookup uses FullName, so the path must match the one used when the file was
        /// deployed.
        /// </summary>
        public void Undeploy(IDeploymentDescriptor deploymentDescriptor) {
            if (deploymentDescriptor.GetFileInfo() == null) return;

            // The list is removed, so Destroy does not walk these names again.
            if (m_DeployedInterceptors.ContainsKey(deploymentDescriptor.GetFileInfo().FullName)) {
                List<string> interceptorList = m_DeployedInterceptors[deploymentDescriptor.GetFileInfo().FullName];
                m_DeployedInterceptors.Remove(deploymentDescriptor.GetFileInfo().FullName);
                UndeployInterceptorList(interceptorList);
            }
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
