using System;
using System.IO;

namespace CyneBex.Kernel.Deployment
{
    /// <summary>
    /// Description: Delegate for deployment events
    /// </summary>	
    public delegate void FileDeploymentEventHandler(FileInfo fileInfo, bool doInstantly);
}
