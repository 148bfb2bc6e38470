using System.IO;

using CyneBex.Kernel.Appdomain;

namespace CyneBex.Kernel.Deployment {
	/// <summary>
	/// This interface defines the deployment manager. The deployment manager is capable
	/// to manage the registered deployers. A deployer is bound to a unique file extension.
	/// The deployment manager manages the temp deploy directory, the deployer do not have to
	/// care about managing the tmp dir.
	/// </summary>
	public interface IDeploymentManager {

		string GetTempDeployDirectory();
		/// <summary>
		/// Temp folders are keyed by the parent node in the file tree.
		/// </summary>
		string CreateTempDeployDirectory( ITreeMx<FileInfo> parentFileInfo );
		void DestroyTempDeployDirectory( ITreeMx<FileInfo> parentFileInfo );
		
		/// <summary>
		/// Only one deployer is bound to each file extension.
		/// </summary>
		void RegisterDeployer(string targetFileExtension, IDeployer deployer);
		void UnregisterDeployer(string targetFileExtension);

		void DeployFile(FileInfo fileInfo, ITreeMx<FileInfo> parentFileInfo, bool doInstantly);
		/// <summary>
		/// This overload names the target domain explicitly.
		/// </summary>
		void DeployFile(FileInfo fileInfo, ITreeMx<FileInfo> parentFileInfo, IAppDomain appDomain, bool doInstantly);
		void UndeployFile(FileInfo fileInfo, bool doInstantly);

	}// eof interface IDeploymentManager
}
