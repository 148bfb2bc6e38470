using System;

namespace CyneBex.Kernel.Deployment.Deployer
{
    /// <summary>
    /// Description: Encapsulates methods for deploying assemblies
    /// </summary>	
    public interface IAssemblyDeployer
    {
        /// <summary>
        /// Sets the file extension of the concrete deployer
        /// </summary>
        /// <param name="targetFileExtension">String</param>
        void SetTargetFileExtension(String targetFileExtension);

        /// <summary>
        /// Sets the deployment manager holding this concrete deployer
        /// </summary>
        /// <param name="deploymentManager">IDeploymentManager</param>
        void SetDeploymentManager(IDeploymentManager deploymentManager);
    }
}
