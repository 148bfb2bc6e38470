using System.IO;

using CyneBex.Kernel.Appdomain;

namespace CyneBex.Kernel.Deployment {
	public interface IDeploymentDescriptor {

		/// <summary>
		/// Describes one file to deploy and the domain that it targets.
		/// </summary>
		FileInfo GetFileInfo();

		// Gets the appdomain where the assembly/lib is or should be deployed
		IAppDomain GetAppDomain();

		// normal return temp deploy folder
		// all other deployers must return their superior deployers tmp directory as a base!
		string GetTempDirectory();

		void DeployFile(FileInfo fileInfo);

	}// eof interface IDeploymentDescriptor
}
