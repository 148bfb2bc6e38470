namespace CyneBex.Kernel.Deployment.Deployer {

// ----------------------------------------------------------------------------------------------

using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using CyneBex;
using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Runtime;
using CyneBex.Kernel.Service;
using CyneBex.Resources;

/**
 * This interface provides methods to configure the ZIPDeployer.
 */
public interface IZIPDeployer {

    /**
      * Sets the target file extension.
      *
      * @param targetFileExtension The new value for the target file extension.
      */
    void SetTargetFileExtension(string targetFileExtension);

    /**
     * Sets a IDeploymentManager object.
     *
     * @param deploymentManager The new IDeploymentManager object.
     */
    void SetDeploymentManager(IDeploymentManager deploymentManager);

   /**
    * Sets a logger in which the ZIP deployer should log.
    *
    * @param logger The new value for the logger.
    */
   void SetLogger(ILogger logger);
}

/**
 * <p>This class is an implementation of a <code>IDeployer</code> and provides features
 * to deploy ZIP archives. The ZIP archive file extension is '.zip'.</p>
 * <p>Right now the ZIPDeployer just deploys the contained files of an archive. Extraction
 * of directory entries is not yet implemented.</p>
 */
public class ZIPDeployer : IDisposableMx, IDeployer, IZIPDeployer, IService {

// PRIVATE VARIABLES  ############################################################################

    [InjectService("cynebex:services=DeploymentManager")]
    private IDeploymentManager m_DeploymentManager = null;

    [InjectService("cynebex:services=Logger")]
    private ILogger m_Logger = null;

    /// <summary>
    /// Default extension used for registration unless SetTargetFileExtension runs before Start.
    /// </summary>
    private string m_TargetFileExtension = ".zip";

// PRIVATE METHODS ###############################################################################

    private string GetZipEntryFullPath(ZipEntry zipEntry, string targetDirectory) {

        // The returned path is absolute and lies inside the target directory; otherwise an
        // InvalidOperationException is thrown.
        string entryFileName = null;

        // A rooted name would make Path.Combine discard the target directory, so its root is cut
        // off first and the rest is placed under the target.
        if (Path.IsPathRooted(zipEntry.Name)) {

        // If the entry is stored with an absolute file path we have to crop
        // the root of the path. But we check if this is the root of a network path (UNC)
        // or the root of the operating system (e.g. 'C:').

        string virtualFilePath = Path.GetPathRoot(zipEntry.Name);

        // After this we remove the root of the file path on every operating system.
        virtualFilePath = zipEntry.Name.Substring(virtualFilePath.Length);

        // Because we allow extraction of all directory structures we can separate the
        // directory and the file name.

        entryFileName = Path.Combine(Path.GetDirectoryName(virtualFilePath), Path.GetFileName(zipEntry.Name));

        } else {

        // If the zip entry is relative we can use it as the new extracted file path.
        entryFileName = zipEntry.Name;

        }

        // Add our internal root to the file path.
        string extractedFileName = Path.Combine(targetDirectory, entryFileName);

        // GetFullPath collapses '.' and '..' segments, so the containment check below compares the
        // real destination rather than the raw entry name.
        string extractedFullPath = Path.GetFullPath(extractedFileName);

        // The extracted file has to stay inside the target directory.
        string targetRoot = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);

        // The trailing separator keeps a sibling folder sharing the prefix, e.g. 'C:\tmp2\a'
        // against root 'C:\tmp', from passing the prefix test.
        if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
            !targetRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
            targetRoot += Path.DirectorySeparatorChar;
        }

        // Ordinal ignore-case prefix test on the fully resolved paths, so an entry such as
        // '..\..\x' that climbs out of the folder fails here and stops the whole archive.
        if (!extractedFullPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase)) {
            throw new InvalidOperationException(string.Format(
                "The ZIP entry '{0}' would be extracted outside of the target directory '{1}'.",
                zipEntry.Name, targetDirectory));
        }

        // Return the complete absolute file path.
        return(extractedFullPath);
    }

    /// <summary>
    /// Always returns true; any failure while writing surfaces as an exception that Deploy catches.
    /// </summary>
    private bool ExtractFile(ZipInputStream inputStream, ZipEntry theEntry, string targetFullPath) {

        // If a target path is given we create its directory structure and extract the file.
        if (targetFullPath.Length > 0) {

            // CreateDirectory succeeds if the folder already exists, so entries sharing a folder
            // need no check first.
            string targetDirectory = Path.GetDirectoryName(targetFullPath);

            if (!string.IsNullOrEmpty(targetDirectory)) {
                Directory.CreateDirectory(targetDirectory);
            }

            // Create the target file. The file will be overridden if there is already
            // a file with the same name.
            using(FileStream fileStream = File.Create(targetFullPath)) {
                // The entry is copied in chunks of at most 4096 bytes, so an entry of 10000 bytes
                // takes three reads with data plus one read returning 0.
                byte[] readBuffer = new byte[4096];

                int currentBytesRead;

                // This loop extracts every byte from the reading stream to the writing stream.
                do {
                    // Read returns 0 at the end of the current entry; that final zero-length Write
                    // is harmless and ends the loop.
                    currentBytesRead = inputStream.Read(readBuffer, 0, readBuffer.Length);
                    fileStream.Write(readBuffer, 0, currentBytesRead);
                } while(currentBytesRead > 0);
            }

        }

        return(true);
    }

// PUBLIC METHODS ################################################################################

    /**
     * Sets a IDeploymentManagerObject object.
     *
     * @param deploymentManager The new value for the IDeploymentManager.
     */
    public void SetDeploymentManager(IDeploymentManager deploymentManager) {

        // Null is rejected because Start and Stop call the manager without checks.
        Assert.IsNotNull(deploymentManager, "The injected deployment manager must not be null.");

        m_DeploymentManager = deploymentManager;
    }

    public void SetTargetFileExtension(string targetFileExtension) {

        // An empty extension is refused so the deployer is never registered under an empty key.
        Assert.IsNotNullOrEmpty(targetFileExtension, "The value for the target file extension must be a valid string.");

        m_TargetFileExtension = targetFileExtension;
    }

    public void SetLogger(ILogger logger) {

        // Every deploy and lifecycle step logs through this logger without a null check.
        Assert.IsNotNull(logger, "The injected logger must not be null.");

        m_Logger = logger;
    }

// INTERFACE IService ##########################################################################

    /**
     * This method is called when CyneBex goes into the <b>CREATED</b>
     * state. If the implementation needs to be in a 'created' state it should
     * implement its create procedure using this method.
     */
    public void Create() {
    }

    /**
     * This method is called when CyneBex goes into the <b>STARTED</b>
     * state. If the implementation needs to be in a 'started' state it should
     * implement its start procedure using this method.
     */
     public void Start() {

        // Register this deployer at the CyneBex deployer manager. It will be called to
        // deploy files with the file extension managed by this plugin.
        m_DeploymentManager.RegisterDeployer(m_TargetFileExtension, this);

        // Logged only after registration returns, so a failing registration produces no start
        // entry.
        m_Logger.Log("ZIP deployer successfully started", ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY);
    }

    /// <summary>
    /// Unregisters under the current extension, so changing the extension between Start and Stop
    /// leaves the old registration in place.
    /// </summary>
    public void Stop() {

        // On stopping we unregister this plugin at the deployment manager.
        m_DeploymentManager.UnregisterDeployer(m_TargetFileExtension);

        // Logged only after unregistration returns, so a failing unregistration produces no stop
        // entry.
        m_Logger.Log("ZIP deployer successfully stopped", ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY);
    }

    /**
     * Is called to notify the bundle that it's being removed. Implement an
     * empty method and leave it out if the destroy call has no purpose,
     * this doesn't mean the bundle isn't used after this call as it might
     * not just be destroyed but also brought back into the bundle object
     * pool.
    */
    public void Destroy() {
    }

// PROTECTED METHODS #############################################################################

    /**
     * Cleanup all managed resources.
     */
    protected override void DoCleanupManagedResources() {
    }

    protected override void DoCleanupUnmanagedResources() {
    }

// INTERFACE IDeployer #####################################################################

    public string GetTargetFileExtension() {
        return(m_TargetFileExtension);
    }

    /// <summary>
    /// Always reports the deployer as isolated.
    /// </summary>
    public bool IsIsolated() {
        return(true);
    }

    // Deploy the given file, all contained files in the zip archive will be
    // extracted belonging to the directory specified by the deploymentDescriptor object.
    public bool Deploy(IDeploymentDescriptor deploymentDescriptor) {

        // A missing descriptor or file counts as nothing to deploy and reports success rather than
        // failure.
        FileInfo deployingFile = deploymentDescriptor != null ? deploymentDescriptor.GetFileInfo() : null;

        if (deploymentDescriptor == null || deployingFile == null) {
            return(true);
        }

        m_Logger.Log("Deploying ZIP archive '{0}'.", new object[]{deployingFile.FullName},
                     ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);

        // FileShare.None locks the archive against any other opener until both streams are closed
        // below.
        FileStream streamOrigin = new FileStream(deployingFile.FullName, FileMode.Open,
                                                 FileAccess.Read, FileShare.None);

        ZipInputStream streamRead = new ZipInputStream(streamOrigin);

        String targetDirectory = deploymentDescriptor.GetTempDirectory();

        ZipEntry zipEntry = null;

        // Currently we extract all entries of the zip archive.
        try {

            // GetNextEntry moves the stream to the next entry's data, so ExtractFile must read the
            // current entry before the loop continues.
            while((zipEntry = streamRead.GetNextEntry()) != null) {

                // Directory entries are skipped; their folders only appear when a file inside them
                // is extracted.
                if (zipEntry.IsFile) {

                    // Create an absolute file path.
                    string targetFullPath = GetZipEntryFullPath(zipEntry, targetDirectory);

                    m_Logger.Log("Extracting file from ZIP archive '{0}' to '{1}'.", new object[]{deployingFile.FullName, targetFullPath},
                                 ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);

                    // Extract the file from the archive
                    if (ExtractFile(streamRead, zipEntry, targetFullPath)) {
                        // If no error occured forward the created file to the deploymentDescriptor.

                        FileInfo extractedFile = new FileInfo(targetFullPath);

                        // Each file is handed on as soon as it is written, so files before a
                        // failing entry are already deployed when false is returned.
                        deploymentDescriptor.DeployFile(extractedFile);
                    }

                }

            }

        } catch (Exception e) {

            m_Logger.Log("An exception occured while extracting file from ZIP archive '{0}'.",
            new object[]{deployingFile.FullName}, ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY, e);

            // Both streams are closed on the error path as well so the locked archive is released.
            streamRead.Close();
            streamOrigin.Close();

            // The exception is logged and turned into false; callers never see it.
            return(false);

        }

        streamRead.Close();
        streamOrigin.Close();

        return(true);
    }

    /// <summary>
    /// Only logs; files extracted into the temporary folder are not removed here.
    /// </summary>
    public void Undeploy(IDeploymentDescriptor deploymentDescriptor) {

        FileInfo deployingFile = deploymentDescriptor != null ? deploymentDescriptor.GetFileInfo() : null;

        if (deploymentDescriptor == null || deployingFile == null) {
            return;
        }

        m_Logger.Log("Undeploying ZIP archive '{0}'.", new object[]{deployingFile.FullName},
                     ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
    }
 }
}
