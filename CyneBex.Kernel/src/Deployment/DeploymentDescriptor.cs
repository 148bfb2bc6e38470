/*
 * Carries what a deployer needs for one file: the file, its node in the deployment tree, the
 * target app domain and the deployment manager. The three-argument constructor leaves the app
 * domain null until SetAppDomain is called. GetTempDirectory and DeployFile both hand work back to
 * the deployment manager, using this descriptor's tree node as the parent.
 */
using System.IO;

using CyneBex.Kernel.Appdomain;

namespace CyneBex.Kernel.Deployment {
    internal class DeploymentDescriptor : IDeploymentDescriptor {
        private FileInfo m_FileInfo;
        private ITreeMx<FileInfo>
               m_ParentFileInfo;
        private IAppDomain m_AppDomain;
        private IDeploymentManager m_DeploymentManager;

        public DeploymentDescriptor(
            IDeploymentManager deploymentManager,
            FileInfo fileInfo,
            ITreeMx<FileInfo> parentFileInfo)
            : this(
                deploymentManager,
                fileInfo,
                parentFileInfo,
                null)
        { }

        public DeploymentDescriptor(
            IDeploymentManager deploymentManager,
            FileInfo fileInfo,
            ITreeMx<FileInfo> parentFileInfo,
            IAppDomain appDomain) {
            this.m_ParentFileInfo = parentFileInfo;
            this.m_DeploymentManager = deploymentManager;
            this.m_FileInfo = fileInfo;
            this.m_AppDomain = appDomain;
        }

        public void SetFileInfo(FileInfo fileInfo) {
            m_FileInfo = fileInfo;
        }

        public void SetAppDomain(IAppDomain appDomain) {
            m_AppDomain = appDomain;
        }

        public FileInfo GetFileInfo() {
            return m_FileInfo;
        }

        public IAppDomain GetAppDomain() {
            return m_AppDomain;
        }

        /// <summary>
        /// Asks the manager for a temporary deploy directory tied to this file's tree node.
        /// </summary>
        public string GetTempDirectory() {
            return m_DeploymentManager.CreateTempDeployDirectory(
                this.m_ParentFileInfo);
        }

        /// <summary>
        /// The new file becomes a child of this node, named by its file name, and is deployed into
        /// the same app domain as this descriptor.
        /// </summary>
        public void DeployFile(
            FileInfo fileInfo) {
            // A file from another domain arrives as a proxy there (FileInfo is a
            // MarshalByRefObject), so the kernel keeps its own copy.
            fileInfo = new FileInfo(fileInfo.FullName);
            m_DeploymentManager.DeployFile(
                fileInfo,
                this.m_ParentFileInfo.CreateChildren(fileInfo.Name, fileInfo),
                GetAppDomain(),
                false);
        }
    }
}
