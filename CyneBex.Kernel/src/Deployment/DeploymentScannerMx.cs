using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Deployment
{
    /// <summary>
    /// Implementation of a file deployment scanner. This scanner can be
    /// plugged into the deployment mechanism of the CyneBex kernel. It
    /// features synchronized watchlist modification.
    /// </summary>
    internal class DeploymentScannerMx : IDisposableMx, IStartableMx
    {
        private String                          m_TargetDir = null;
        private Int32                           m_ScanInterval = -1;
        private Boolean                         m_SearchRecursive = true;

        private Boolean                         m_IsRunning = false;
        private Dictionary<String, FileInfo>    m_FileWatchlist = null;
        private Thread                          m_DeployThread = null;

        public event FileDeploymentEventHandler OnFileDeploy;
        public event FileDeploymentEventHandler OnFileUndeploy;

        public DeploymentScannerMx()
        {
            this.m_FileWatchlist = new Dictionary<String, FileInfo>();
        }

        /// <summary>
        /// Operative deployment method executed within the deployment
        /// thread.
        /// </summary>
        private void Deployment()
        {
            Logger.Log("Start deployment scanner [dir: {0}, scan-interval: {1}]",
                new Object[] { this.m_TargetDir, this.m_ScanInterval },
                ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);

            // The loop also ends once cleanup has nulled the watchlist, so a disposed scanner
            // stops on its next cycle.
            while (this.m_IsRunning && this.m_FileWatchlist != null)
            {
                // The directory is listed outside the lock, so the watchlist is held only for the
                // comparison and the events it raises.
                Dictionary<String, FileInfo> actualList = this.GetFileInfos();
                lock (this.m_FileWatchlist)
                {
                    // Removals are collected first because UndeployFile removes from the
                    // dictionary, and changing it while enumerating its keys throws.
                    Stack<FileInfo> removing = new Stack<FileInfo>();
                    foreach (String fileName in this.m_FileWatchlist.Keys)
                        if (!actualList.ContainsKey(fileName))
                            removing.Push(this.m_FileWatchlist[fileName]);
                    while (removing.Count > 0)
                        this.UndeployFile(removing.Pop(), false);
                    removing.Clear();
                    removing = null;

                    foreach (FileInfo fileInfo in actualList.Values)
                    {
                        if (this.m_FileWatchlist.ContainsKey(fileInfo.FullName))
                        {
                            // A file found under the same full path counts as changed when its
                            // length or last write time differs; the path test is always equal
                            // here.
                            if (this.HasFileChanged(this.m_FileWatchlist[fileInfo.FullName], fileInfo))
                            {
                                // A changed file raises an instant undeploy of the file as it was
                                // recorded, and then a normal deploy, so handlers see the old
                                // content withdrawn before the new one arrives.
                                this.UndeployFile(this.m_FileWatchlist[fileInfo.FullName], true);
                                this.DeployFile(fileInfo, false);
                            }
                        }
                        else
                        {
                            this.DeployFile(fileInfo, false);
                        }
                    }
                    actualList.Clear();
                    actualList = null;
                }

                // An interval of zero makes the loop rescan without pausing; Start rejects only
                // negative values.
                Thread.Sleep(this.m_ScanInterval);
            }
            
            Logger.Log("Stopped deployment scanner [dir: {0}]",
                new Object[] { this.m_TargetDir },
                ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
        }

        /// <summary>
        /// Returns the list of deployment files that suit the configured
        /// searching constraints.
        /// </summary>
        /// <returns>The deployment file list.</returns>
        private Dictionary<String, FileInfo> GetFileInfos()
        {
            // Recursion is the default; only an explicit false limits the listing to the top
            // directory.
            SearchOption option = SearchOption.AllDirectories;
            if (!this.m_SearchRecursive)
                option = SearchOption.TopDirectoryOnly;
            String[] filePaths = Directory.GetFiles(this.m_TargetDir, CommonStrings.DEPLOYMENT_SCANNER_SEARCH_PATTERN, option);

            Dictionary<String, FileInfo> results = new Dictionary<String, FileInfo>();

            FileInfo fileInfo;
            foreach (String file in filePaths)
            {
                fileInfo = new FileInfo(file);
                // Keys are full paths, so the same name in two subdirectories gives two distinct
                // entries.
                results.Add(fileInfo.FullName, fileInfo);
            }

            return results;
        }

        /// <summary>
        /// Returns if given files differ in their corresponding path, length
        /// and last write timestamp.
        /// </summary>
        /// <param name="file1">First file's file information.</param>
        /// <param name="file2">Second file's file information.</param>
        /// <returns><code>true</code> if changed, otherwise <code>false</code>.</returns>
        private Boolean HasFileChanged(FileInfo file1, FileInfo file2)
        {
            // Both FileInfo objects hold snapshots, so this compares the last recorded state with
            // the current listing, not live values.
            if (!file1.FullName.Equals(file2.FullName)
                || file1.LastWriteTime != file2.LastWriteTime
                || file1.Length != file2.Length)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes given file within the watchlist and invokes the undeployment
        /// event.
        /// </summary>
        /// <param name="fileInfo">Accordant file information.</param>
        /// <param name="doInstantly">Instantly call the undeployment event handler.</param>
        private void UndeployFile(FileInfo fileInfo, Boolean doInstantly)
        {
            Logger.Log("Deployment scanner detected undeployment of file '{0}'.",
                new Object[] { fileInfo.FullName }, ELogLevel.INFO);
            
            // Removing a path that is absent is a no-op, so a double undeploy still raises the
            // event twice.
            this.m_FileWatchlist.Remove(fileInfo.FullName);

            if (this.OnFileUndeploy != null)
                this.OnFileUndeploy(fileInfo, doInstantly);
        }

        /// <summary>
        /// Adds given file to the watchlist and invokes the deployment
        /// event.
        /// </summary>
        /// <param name="fileInfo">Accordant file information.</param>
        /// <param name="doInstantly">Instantly call the deployment event handler.</param>
        private void DeployFile(FileInfo fileInfo, Boolean doInstantly)
        {
            Logger.Log("Deployment scanner detected deployment of file '{0}'.",
                new Object[] { fileInfo.FullName }, ELogLevel.INFO);

            // Add throws on a duplicate key, so callers must remove an existing entry before
            // redeploying it. Refresh reads the file's state now, since a FileInfo reads it only
            // when first asked, and HasFileChanged compares against this state.
            fileInfo.Refresh();
            this.m_FileWatchlist.Add(fileInfo.FullName, fileInfo);
            
            if (this.OnFileDeploy != null)
                this.OnFileDeploy(fileInfo, doInstantly);
        }

        /// <summary>
        /// Cleanup method called on disposal if kernel. Invokes the <see cref="Stop"/>
        /// method.
        /// </summary>
        protected override void DoCleanupManagedResources()
        {
            // Stop runs first so the worker thread is no longer scanning when the watchlist is
            // emptied and set to null.
            Stop();

            lock (this.m_FileWatchlist)
            {
                // Every remaining file raises an undeploy event before the list is discarded, so
                // handlers can release what they deployed. The events are raised in watchlist
                // order, so the deployment manager's stack undeploys the newest file first.
                Queue<FileInfo> reseting = new Queue<FileInfo>();
                foreach (FileInfo info in this.m_FileWatchlist.Values)
                    reseting.Enqueue(info);
                while (reseting.Count > 0)
                    this.UndeployFile(reseting.Dequeue(), false);
                reseting.Clear();
                reseting = null;

                this.m_FileWatchlist.Clear();
                this.m_FileWatchlist = null;
            }
        }

        /// <summary>
        /// Empty (has no unmanaged resources) cleanup method called on
        /// disposal if kernel.
        /// </summary>
        protected override void DoCleanupUnmanagedResources()
        {
            // Does nothing
        }

        /// <summary>
        /// Checks for given file extension all already deployed files and the
        /// corresponding deployment and undeployment events.
        /// </summary>
        /// <param name="fileExtension">File extension of the files to redeploy.</param>
        public void ResetFileExtension(String fileExtension)
        {
            lock (this.m_FileWatchlist)
            {
                Stack<FileInfo> reseting = new Stack<FileInfo>();
                // EndsWith is a plain suffix test, so ".dll" also matches a path ending in
                // "x.dll", and an empty extension matches every file.
                foreach (KeyValuePair<String, FileInfo> pair in this.m_FileWatchlist)
                    if (pair.Key.EndsWith(fileExtension))
                        reseting.Push(pair.Value);
                while (reseting.Count > 0)
                {
                    FileInfo info = reseting.Pop();
                    // The same FileInfo snapshot is reused for both events, so the redeploy does
                    // not reread the file from disk.
                    this.UndeployFile(info, true);
                    this.DeployFile(info, false);
                }
            }
        }

        /// <summary>
        /// Registers the deployment target directory. Expected to be a
        /// directory with read access.
        /// </summary>
        /// <param name="targetDir">Deployment scanner target directory.</param>
        public void SetTargetDirectory(String targetDir)
        {
            // Target directory and scan interval are fixed while running because the worker reads
            // them without locking.
            if (this.m_IsRunning)
                throw new Exception(
                    "Not able to set target directory while the deployment scanner is running.");
            
            this.m_TargetDir = targetDir;
        }

        /// <summary>
        /// Returns the currently configured deployment scanner target
        /// directory.
        /// </summary>
        /// <returns>The deployment scanner target directory.</returns>
        public String GetTargetDirectory()
        {
            return this.m_TargetDir;
        }

        /// <summary>
        /// Sets the interval between two consecutive scan cycles in milliseconds.
        /// </summary>
        /// <param name="scanInterval">Time in milliseconds between two scan-cycles.</param>
        public void SetScanInterval(Int32 scanInterval)
        {
            if (this.m_IsRunning)
                throw new Exception(
                    "Not able to set scan interval while the deployment scanner is running.");

            this.m_ScanInterval = scanInterval;
        }

        /// <summary>
        /// Return the currently configured time interval in milliseconds
        /// between two scan-cycles.
        /// </summary>
        /// <returns>The time in milliseconds between two scan-cycles.</returns>
        public Int32 GetScanInterval()
        {
            return this.m_ScanInterval;
        }

        /// <summary>
        /// Set the search recursive flag. If set to <code>false</code>, only
        /// the top-directory of a multiple directory must match any rule, in
        /// all other cases, all found directories are scanned recursively.
        /// </summary>
        /// <param name="searchRecursive">Set to <code>true</code> to search the directory structure recursively, otherwise set to <code>false</code> to search only the directory itself.</param>
        public void SetSearchRecursive(Boolean searchRecursive)
        {
            this.m_SearchRecursive = searchRecursive;
        }

        /// <summary>
        /// Returns the currently configured search recursive flag.
        /// </summary>
        /// <seealso cref="DeploymentScannerMx.SetSearchRecursive(Boolean)"/>
        /// <returns><code>true</code> if set, otherwise <code>false</code>.</returns>
        public Boolean GetSearchRecursive()
        {
            return this.m_SearchRecursive;
        }

        /// <summary>
        /// Starts the deployment scanning process.
        /// </summary>
        public void Start()
        {
            // Start needs an existing, non-empty target directory and a non-negative interval; the
            // interval default is -1, so it must be set first.
            if (this.m_TargetDir == null || this.m_TargetDir.Length == 0
                || !Directory.Exists(this.m_TargetDir))
                throw new Exception(
                    "No valid target directory specified for the deployment scanner.");

            if (this.m_ScanInterval < 0)
                throw new Exception(
                    "No valid scan interval specified for the deployment scanner.");

            // The flag is set before the worker starts, so Stop called right after Start sees it
            // and joins the worker.
            this.m_IsRunning = true;
            this.m_DeployThread = new Thread(this.Deployment);
            this.m_DeployThread.Start();
        }

        /// <summary>
        /// Stops the deployment scanning process.
        /// </summary>
        public void Stop()
        {
            // Stop blocks until the current cycle, including its sleep, has finished, which can
            // take up to one full scan interval.
            if (this.m_IsRunning)
            {
                this.m_IsRunning = false;
                Logger.Log("Invoked deployment scanner stop [dir: {0}, scan-interval: {1}]",
                    new Object[] { this.m_TargetDir, this.m_ScanInterval });
                this.m_DeployThread.Join();
            }
        }
    }
}
