/*
 * Builds the kernel's deployment scanners and acts as their single point of control. The
 * constructor first hands each library file matching the deployment pattern in the configured lib
 * folder, then each configured injected library, to the app-domain manager. Only then does it
 * create one scanner per configured target directory, registered under that directory. Each
 * scanner's deploy and undeploy events are re-raised through this manager's own events, so
 * subscribers attach here once. Start, Stop, extension reset and cleanup fan out to all registered
 * scanners.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using CyneBex;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Configuration;
using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Deployment
{
    /// <summary>
    /// Description: Initiate deployment scanner and start /stop them
    /// </summary>	
    internal class DeploymentScannerManagerMx : IRegistryMx<DeploymentScannerMx, DeploymentScannerManagerMx>, IManagerMx<DeploymentScannerMx>, IStartableMx
    {
        /// <summary>
        /// Backing delegates for the two public events. The accessors below lock on this instance,
        /// so concurrent subscribe and unsubscribe calls don't lose handlers.
        /// </summary>
        private FileDeploymentEventHandler onFileDeploy;
        private FileDeploymentEventHandler onFileUndeploy;

        public event FileDeploymentEventHandler OnFileDeploy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onFileDeploy += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onFileDeploy -= value; }
        }
        public event FileDeploymentEventHandler OnFileUndeploy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onFileUndeploy += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onFileUndeploy -= value; }
        }

        /// <summary>
        /// Order matters: libs are added to the pool before any scanner is created. Scanners are
        /// only created and configured here, and starting them is left to Start.
        /// </summary>
        public DeploymentScannerManagerMx()
        {
            findAllStaticLibs();
            addInjectedLibs();
            loadDeploymentScanners();
        }

        /// <summary>
        /// automatically load static / third party dll
        /// </summary>
        private void findAllStaticLibs()
        {
            bool libSearchRecursive = ConfigurationMx.GetKernelConfiguration().staticLibSearchRecursive;

            string staticLibPath = ConfigurationMx.GetKernelConfiguration().staticLibPath;
            // A missing path is logged, and no static libs are loaded.
            if (staticLibPath == null)
            {
                Logger.Log("The lib folder has not been configured", ELogLevel.FATAL, CommonStrings.DEFAULT_LOG_CATEGORY);
                return;
            }

            // A missing lib folder is created, so the search below finds it empty instead of
            // throwing DirectoryNotFoundException.
            if (!Directory.Exists(staticLibPath))
                Directory.CreateDirectory(staticLibPath);

            // TopDirectoryOnly is the default, and recursive mode switches to AllDirectories; for
            // example, lib/x/A.dll is found only in recursive mode.
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            if (libSearchRecursive)
                searchOption = SearchOption.AllDirectories;
            string[] libFiles = Directory.GetFiles(staticLibPath, CommonStrings.DEPLOYMENT_ASSEMBLY_SEARCH_PATTERN, searchOption);

            foreach (string libFile in libFiles)
                AddFileToStaticLibList(libFile);
        }

        private void addInjectedLibs()
        {
            // Injected libs are explicit file paths rather than a folder search. Each one goes
            // through the same existence check as the folder results.
            string[] injectedLibs = ConfigurationMx.GetKernelConfiguration().injectedLibs;

            foreach (string libFile in injectedLibs)
                AddFileToStaticLibList(libFile);
        }

        /// <summary>
        /// Shared by both lib sources. A path that doesn't exist is skipped without a log entry.
        /// Otherwise the file is added to the app-domain manager's static lib pool and logged by
        /// bare name, so lib/Foo.Bar.dll is logged as Foo.Bar.
        /// </summary>
        private void AddFileToStaticLibList(string filename)
        {
            if (!File.Exists(filename))
                return;

            FileInfo fi = new FileInfo(filename);
            string strLibFileNameWithoutExt = Path.GetFileNameWithoutExtension(fi.FullName);
            AppDomainManagerMx.GetInstance().AddStaticLib(fi);
            Logger.Log("Added static lib '{0}' into pool", new object[] { strLibFileNameWithoutExt }, ELogLevel.INFO
                   , CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        /// <summary>
        /// Loads deployment scanners from the configuration file
        /// </summary>
        private void loadDeploymentScanners()
        {
            Logger.Log("Loading deployment scanners from configuration file", ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            // One scanner is made per configuration entry. An entry without a target directory is
            // logged as fatal and skipped, and the remaining entries are still created.
            DeploymentScannerConfiguration[] scanners = ConfigurationMx.GetDeploymentScannerConfiguration();
            foreach (DeploymentScannerConfiguration scanner in scanners)
            {
                // a target dir must be given
                if (scanner.targetDir == null || scanner.targetDir == string.Empty)
                {
                    Logger.Log("Not able to create deployment scanner '{0}': There must be a target directory for every deployment scanner."
                        , new Object[] { scanner.name }, ELogLevel.FATAL, CommonStrings.DEFAULT_LOG_CATEGORY);
                    continue;
                }

                // The target directory is both the registry key and the scanned folder, so Destroy
                // later looks scanners up by directory.
                DeploymentScannerMx deploymentScanner = Create(scanner.targetDir);
                deploymentScanner.SetTargetDirectory(scanner.targetDir);
                deploymentScanner.SetScanInterval(scanner.searchInterval);
                deploymentScanner.SetSearchRecursive(scanner.searchRecursive);
                // because scanner is a one-way path, events need to be forwarded
                deploymentScanner.OnFileDeploy += new FileDeploymentEventHandler(OnFileDeployHandler);
                deploymentScanner.OnFileUndeploy += new FileDeploymentEventHandler(OnFileUndeployHandler);
            }

        }

        #region Delegate methods
        private void OnFileDeployHandler(FileInfo fileInfo, bool doInstantly)
        {
            // Each event is raised only when it has at least one subscriber; with none it is
            // dropped. The field is read once, so a subscriber leaving meanwhile does no harm.
            FileDeploymentEventHandler handler = onFileDeploy;
            if (handler != null)
                handler(fileInfo, doInstantly);
        }

        /// <summary>
        /// Mirrors the deploy forwarding for undeploy events, passing the scanner's file and
        /// instant flag on unchanged.
        /// </summary>
        private void OnFileUndeployHandler(FileInfo fileInfo, bool doInstantly)
        {
            FileDeploymentEventHandler handler = onFileUndeploy;
            if (handler != null)
                handler(fileInfo, doInstantly);
        }
        #endregion

        /// <summary>
        /// Forwards an extension reset to every registered scanner. With no scanners it does
        /// nothing and logs nothing.
        /// </summary>
        public void ResetFileExtension(string fileExtension)
        {
            if (HasObjects())
            {
                Logger.Log("Reset status for fileextension '{0}'.", new object[] { fileExtension }, ELogLevel.DEBUG);
                DeploymentScannerMx[] scanners = GetAllObjects();
                foreach (DeploymentScannerMx scanner in scanners)
                    scanner.ResetFileExtension(fileExtension);
            }
        }

        // Overwrite the dispose function to dispose all stored scanners
        protected override void DoCleanupManagedResources()
        {
            // Scanners are stopped before they are destroyed. The keys are collected into an array
            // first, then each Destroy unregisters and disposes one scanner, and the base cleanup
            // runs last.
            Stop();
            String[] keys = GetAllKeys();
            foreach (String key in keys)
                Destroy(key);
            base.DoCleanupManagedResources();
        }
		
		#region IManagerMx Members

        /// <summary>
        /// Creates a deployment scanner for the given directory
        /// </summary>
        public DeploymentScannerMx Create(string targetDirectory)
        {
            // Only builds and registers the scanner. The caller sets directory, interval and
            // recursion and wires the events, as loadDeploymentScanners does.
            DeploymentScannerMx deploymentScanner = new DeploymentScannerMx();
            Register(targetDirectory, deploymentScanner);
            Logger.Log("Created deployment scanner [dir: {0}]", new object[] { targetDirectory }, ELogLevel.INFO
                , CommonStrings.DEFAULT_LOG_CATEGORY);
            return deploymentScanner;
        }

        /// <summary>
        /// Destroys the deployment scanner with the given directory
        /// </summary>
        public void Destroy(String targetDirectory)
        {
            // An unknown directory is ignored. The scanner is unregistered before disposal, so the
            // registry stops handing it out before it is disposed.
            DeploymentScannerMx deploymentScanner = GetObject(targetDirectory);
            if (deploymentScanner != null)
            {
                Unregister(targetDirectory);
                deploymentScanner.Dispose();
                Logger.Log("Destroyed deployment scanner [dir: {0}]", new object[] { targetDirectory }, ELogLevel.INFO
                    , CommonStrings.DEFAULT_LOG_CATEGORY);
            }
        }

		#endregion
		
        #region IStartableMx Members

        public void Start()
        {
            // Starts each scanner registered at the time of the call; an empty registry makes this
            // a no-op.
            DeploymentScannerMx[] scanners = GetAllObjects();
            foreach (DeploymentScannerMx scanner in scanners)
                scanner.Start();
        }

        public void Stop()
        {
            // Stops each registered scanner. Cleanup calls this before destroying them.
            DeploymentScannerMx[] scanners = GetAllObjects();
            foreach (DeploymentScannerMx scanner in scanners)
                scanner.Stop();
        }

        #endregion
    }
}
