using System;
using System.IO;
using System.Net;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;

using CyneBex.Resources;
using CyneBex.Updater.OM;

namespace CyneBex.Updater
{
    class CyneBexUpdater
    {
        #region class members

        string m_InstalledVersion;
        update m_UpdateDocument;

        bool m_IsDownloadCompleted;
        bool m_HasDownloadAnError;

        string m_PathToDownloadedUpdatePack;

        #endregion

        #region constructors

        public CyneBexUpdater()
        {
            // search installed version
            m_InstalledVersion = GetInstalledVersion();
            if (m_InstalledVersion != null)
                CyneBexUpdaterMain.PrintLine("Installed CyneBex version found: " + m_InstalledVersion);
            else
                CyneBexUpdaterMain.PrintLine("No installed CyneBex version found.");

            // load update.xml
            LoadUpdateXml();
        }

        #endregion

        #region private methods

        string GetInstalledVersion()
        {
            // check if we can find the uninstall registry key for CyneBex on 
            // windows systems
            RegistryKey Key = Registry.LocalMachine.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CyneBex");

            if (Key != null)
            {
                // if the registry key could be found, we return the installed version of
                // CyneBex
                return (string)Key.GetValue("DisplayVersion");
            }

            // no CyneBex installation found
            return null;
        }

        void LoadUpdateXml()
        {
            CyneBexUpdaterMain.Print("Downloading update informations from '" + CommonStrings.URI_UPDATE_XML + "' ... ");

            // prepare the downloader
            WebClient Downloader = new WebClient();
            try
            {
                // download update.xml in memory
                byte[] Buffer = Downloader.DownloadData(CommonStrings.URI_UPDATE_XML);

                // prepare a stream from the update.xml in memory
                StreamReader TextReader = new StreamReader(new MemoryStream(Buffer));

                // read the update.xml into a data structure
                XmlSerializer serializer = new XmlSerializer(typeof(update));
                m_UpdateDocument = (update)serializer.Deserialize(TextReader);
                TextReader.Close();
                TextReader = null;

                CyneBexUpdaterMain.PrintLine("[OK]");
            }
            catch (Exception ex)
            {
                CyneBexUpdaterMain.PrintLine("[ERROR]");

                CyneBexUpdaterMain.PrintException(ex);
            }

            // tidy up
            Downloader.Dispose();
            Downloader = null;
        }

        int CompareVersions(string version1, string version2)
        {
            // escape for null strings
            if ((version1 == null) || (version1 == String.Empty))
                return 1;
            if ((version2 == null) || (version2 == String.Empty))
                return -1;

            // escape for the same version strings
            if (version1.Equals(version2))
                return 0;

            // parse the version strings into version components
            string[] Version1Components = version1.Split(new char[] { '.' });
            string[] Version2Components = version2.Split(new char[] { '.' });

            // compare all available components
            for (int Counter = 0; Counter < Math.Min(Version1Components.Length, Version2Components.Length); Counter++)
            {
                // parse the version components into integers
                int Version1IntComponent = int.Parse(Version1Components[Counter]);
                int Version2IntComponent = int.Parse(Version2Components[Counter]);

                // compare the integers
                if (version1 != version2)
                {
                    if (Version1IntComponent > Version2IntComponent)
                        return -1;
                    if (Version1IntComponent < Version2IntComponent)
                        return 1;
                }
            }

            // we didn't find an difference in the common components, so the version with more
            // components is the bigger one
            return Version2Components.Length.CompareTo(Version1Components.Length);
        }

        updatepack GetUpdatePack()
        {
            if ((m_UpdateDocument == null) || (m_UpdateDocument.updatepack == null))
                return null;

            updatepack UpdatePack = null;
            foreach (updatepack Pack in m_UpdateDocument.updatepack)
            {
                // check if the version is bigger than the installed version
                if (CompareVersions(Pack.version, m_InstalledVersion) <= -1)
                {
                    // check if this is a upgrade over our last version (or the last
                    // version didn't refresh all parameters until now)
                    if ((UpdatePack == null) || (CompareVersions(Pack.version, UpdatePack.version) <= -1))
                    {
                        bool ConsiderPack = (Pack.compatibleversions == null);

                        // check for compatible versions
                        if (Pack.compatibleversions != null)
                        {
                            // search version strings that match the installed version
                            foreach (string Version in Pack.compatibleversions)
                            {
                                // check if the installed version starts with the same version string
                                // as the version in the compatible version list
                                if ((m_InstalledVersion != null) && m_InstalledVersion.StartsWith(Version,
                                    StringComparison.InvariantCultureIgnoreCase))
                                    ConsiderPack = true;
                            }
                        }

                        // if this update pack is compatible, we consider it as an update
                        if (ConsiderPack)
                            UpdatePack = Pack;
                    }
                }
            }

            return UpdatePack;
        }

        void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // check if an error occurred
            if (e.Error != null)
            {
                CyneBexUpdaterMain.PrintException(e.Error);
                m_HasDownloadAnError = true;
            }
            else if (e.Cancelled)
            {
                CyneBexUpdaterMain.PrintException(new Exception("The download has been canceled."));
                m_HasDownloadAnError = true;
            }

            // download completed
            m_IsDownloadCompleted = true;
        }

        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // reset the cursor to the beginning of the progress bar
            Console.CursorLeft = 0;

            // always print a 100% long progress bar on the console
            CyneBexUpdaterMain.Print("[", false);
            for (int Counter = 0; Counter < e.ProgressPercentage / 5; Counter++)
                CyneBexUpdaterMain.Print("*", false);
            for (int Counter = e.ProgressPercentage / 5; Counter < 20; Counter++)
                CyneBexUpdaterMain.Print(" ", false);
            CyneBexUpdaterMain.Print("]", false);
        }

        #endregion

        #region public methods

        public bool IsUpdateAvailable()
        {
            // if there is an available update pack, then an update is available
            return GetUpdatePack() != null;
        }

        public string GetUpdatePackName()
        {
            return GetUpdatePack().name;
        }

        public bool DownloadUpdatePack()
        {
            // prepare the downloader
            WebClient Downloader = new WebClient();
            Downloader.DownloadFileCompleted +=
                new AsyncCompletedEventHandler(DownloadFileCompleted);
            Downloader.DownloadProgressChanged +=
                new DownloadProgressChangedEventHandler(DownloadProgressChanged);

            updatepack Pack = GetUpdatePack();

            // load the update to the temp path first
            string TempPath = Path.GetTempPath();

            // iterate over mirror server to download the update
            foreach (string Mirror in Pack.mirrors)
            {
                // reset flags
                m_IsDownloadCompleted = false;
                m_HasDownloadAnError = false;

                CyneBexUpdaterMain.PrintLine("");
                CyneBexUpdaterMain.PrintLine("Download update pack from '" + Mirror + "' ...");
                CyneBexUpdaterMain.PrintLine("0%                100%", false);

                // start the asynchronous download
                Downloader.DownloadFileAsync(new Uri(Mirror),
                    Path.Combine(TempPath, Path.GetFileName(Mirror)));

                // wait till the download is completed
                while (m_IsDownloadCompleted == false)
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine();

                // check whether the download didn't produce an error
                // if we have an error, simply try the next server, otherwise
                // accept the current file as the update pack
                if (!m_HasDownloadAnError)
                {
                    m_PathToDownloadedUpdatePack = Path.Combine(
                        TempPath, Path.GetFileName(Mirror));
                    break;
                }
            }

            // clean up
            Downloader.Dispose();
            Downloader = null;

            // report result
            return m_IsDownloadCompleted && !m_HasDownloadAnError;
        }

        public void RunUpdatePack()
        {
            CyneBexUpdaterMain.PrintLine("Start update pack installation ... ");

            if (m_PathToDownloadedUpdatePack != null)
            {
                Process.Start(m_PathToDownloadedUpdatePack);
            }
        }

        #endregion
    }
}
