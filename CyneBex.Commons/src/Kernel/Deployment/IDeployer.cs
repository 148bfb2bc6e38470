/*
 * Contract for a deployer bound to one target file extension, deploying and undeploying
 * descriptors.
 */
namespace CyneBex.Kernel.Deployment {
	public interface IDeployer {

		string GetTargetFileExtension();
		bool IsIsolated();

		bool Deploy(IDeploymentDescriptor deploymentDescriptor);
		void Undeploy(IDeploymentDescriptor deploymentDescriptor);

	}// eof interface IDeployer
}
