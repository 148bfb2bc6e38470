/*
 * Keeps deployers keyed by names of the form "order:suffix", for example "550:-interceptor.xml".
 * Alongside the base registry, it holds m_DeploymentOrder, a sorted map from order to the suffixes
 * registered at that order. GetRegisteredDeployer picks a deployer for a file by suffix.
 * GetRegisteredDeploymentOrder gives a file's order, so lower orders can be deployed first.
 * Register and Unregister keep both maps in step, and each tells the DeploymentScannerManagerMx
 * singleton about the suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CyneBex.Kernel.Logging;

namespace CyneBex.Kernel.Deployment {
	internal class DeployerRegistryMx : IRegistryMx<IDeployer, DeployerRegistryMx> {
        private static int DEFAULT_DEPLOYMENT_ORDER = 500;
        private SortedDictionary<int, List<string>> m_DeploymentOrder;

        public DeployerRegistryMx() {
            m_DeploymentOrder = new SortedDictionary<int, List<string>>();
		}

        /// <summary>
        /// "550:-interceptor.xml" gives 550. ".dll" and ":.dll" give the default 500. Values above
        /// 1000 become 999, and zero or negatives become 1. A non-numeric prefix makes int.Parse
        /// throw.
        /// </summary>
        private int GetDeploymentOrder(string fullDeployerName) {
            int deploymentOrder = DEFAULT_DEPLOYMENT_ORDER;

            if (fullDeployerName.Contains(":")) {
                string[] nameParts = fullDeployerName.Split(':');
                if (nameParts[0].Length > 0) {
                    deploymentOrder = int.Parse(nameParts[0]);
                    if (deploymentOrder > 1000) deploymentOrder = 999;
                    if (deploymentOrder <= 0) deploymentOrder = 1;
                }
            }

            return deploymentOrder;
        }

        /// <summary>
        /// "550:-interceptor.xml" gives "-interceptor.xml", and ".dll" stays ".dll". When the part
        /// after the colon is empty, as in "500:", the whole string is returned.
        /// </summary>
        private string GetDeployerName(string fullDeployerName) {
            string deployerName = fullDeployerName;

            if (fullDeployerName.Contains(":")) {
                string[] nameParts = fullDeployerName.Split(':');
                if (nameParts[1].Length > 0) {
                    deployerName = nameParts[1];
                }
            }

            return deployerName;
        }

        /// <summary>
        /// Returns the first key, in GetAllKeys order, whose suffix ends the file name, or null
        /// when none matches.
        /// </summary>
        public IDeployer GetRegisteredDeployer(string fileName) {
            string[] keys = GetAllKeys();

            foreach (string key in keys) {
                if (fileName.EndsWith(GetDeployerName(key))) {
                    return GetObject(key);
                }
            }

            return null;
        }

        /// <summary>
        /// SortedDictionary enumerates ascending orders, so the lowest order with a matching suffix
        /// wins. "a-interceptor.xml" gives 550, and a file matching no suffix gets 500.
        /// </summary>
        public int GetRegisteredDeploymentOrder(FileInfo fileInfo) {
            foreach (KeyValuePair<int, List<string>> kvp in m_DeploymentOrder) {
                foreach (string fileExtension in kvp.Value) {
                    if (fileInfo.FullName.EndsWith(fileExtension)) {
                        return kvp.Key;
                    }
                }
            }

            return DEFAULT_DEPLOYMENT_ORDER;
        }

        public override void Register(string name, IDeployer registryObject) {
            string deployerName = GetDeployerName(name);
            int deploymentOrder = GetDeploymentOrder(name);

            // Only a suffix that is already registered counts as a duplicate, so "-service.xml"
            // may follow ".xml".
            if (Array.Exists(GetAllKeys(), key => GetDeployerName(key).Equals(deployerName))) {
                Logger.Log(
                  "Cannot register deployer '{0}': Another deployer with the same name already exists.",
                  new object[] { deployerName },
                  ELogLevel.ERROR);
                return;
            }

            base.Register(name, registryObject);

            List<string> deployerNames = null;
            // Several deployers may share one order, so the suffix is appended to that order's
            // list.
            if (m_DeploymentOrder.ContainsKey(deploymentOrder)) {
                deployerNames = m_DeploymentOrder[deploymentOrder];
            } else {
                deployerNames = new List<string>();
            }
            deployerNames.Add(deployerName);
            m_DeploymentOrder[deploymentOrder] = deployerNames;

            Logger.Log(
                "Registered deployer '{0}' for '*{1}' [deployment order: {2}]",
                new object[] { registryObject.GetType().FullName, deployerName, deploymentOrder });

            DeploymentScannerManagerMx.GetInstance().ResetFileExtension(deployerName);
        }

        /// <summary>
        /// The name must carry the same order prefix as at Register, or the suffix is looked for in
        /// the wrong bucket. An emptied bucket is dropped so order lookups skip it.
        /// </summary>
        public override void Unregister(string name) {
            string deployerName = GetDeployerName(name);
            int deploymentOrder = GetDeploymentOrder(name);

            base.Unregister(name);
            if (m_DeploymentOrder.ContainsKey(deploymentOrder)) {
                List<string> deployerNames = m_DeploymentOrder[deploymentOrder];
                deployerNames.Remove(deployerName);
                if (deployerNames.Count == 0) {
                    m_DeploymentOrder.Remove(deploymentOrder);
                }
            }

            Logger.Log(
                "Unregistered deployer for '*{0}' [deployment order: {1}]",
                new object[] { deployerName, deploymentOrder });

            DeploymentScannerManagerMx.GetInstance().ResetFileExtension(deployerName);
        }
    }
}
