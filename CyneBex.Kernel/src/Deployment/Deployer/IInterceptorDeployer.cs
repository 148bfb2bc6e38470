using System;

namespace CyneBex.Kernel.Deployment.Deployer
{
    /// <summary>
    /// Its members match IAssemblyDeployer, yet it does not derive from that interface, so one type
    /// does not stand in for the other.
    /// </summary>
    public interface IInterceptorDeployer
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
