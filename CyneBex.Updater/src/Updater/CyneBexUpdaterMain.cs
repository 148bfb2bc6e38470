using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using CyneBex.Resources;

namespace CyneBex.Updater
{
    class CyneBexUpdaterMain
    {
        #region class members

        static bool FLAG_SILENTMODE = false;
        static bool FLAG_AUTOMATICMODE = false;
        static string LOGFILE_NAME = CommonStrings.DEFAULT_LOGFILE;

        #endregion

        #region private methods

        static void DoUpdate()
        {
            CyneBexUpdater Updater = new CyneBexUpdater();

            PrintLine("");

            if (!Updater.IsUpdateAvailable())
            {
                PrintLine("No available update packs found. CyneBex is currently up to date.");
                return;
            }

            PrintLine("Update pack found: " + Updater.GetUpdatePackName());

            // check if the manual mode was turned on ...
            if (!FLAG_AUTOMATICMODE)
            {
                // ... if yes, show a little confirmation message
                Print("Do you want to download and install the update pack now (Y/N)? ");

                // quit if the upater is not confirmed (also at the end of the input)
                if (!"Y".Equals(Console.ReadLine(), StringComparison.CurrentCultureIgnoreCase))
                    return;
            }

            // download the update package from the CyneBex update site
            if (!Updater.DownloadUpdatePack())
            {
                PrintLine("The update was not able to download the update pack.");
                return;
            }

            PrintLine("");

            // install the update package
            Updater.RunUpdatePack();
        }

        static void PrintHelp()
        {
            System.Console.WriteLine(CommonStrings.CONSOLE_HEADER);
            System.Console.WriteLine();
            System.Console.WriteLine(CommonStrings.HELPTEXT);
        }

        static bool ParseLogfileName(string logfileName)
        {
            // check if the parsed filename is valid
            if ((logfileName == null) || (logfileName.Equals(String.Empty)))
                return false;

            // update the global settings
            CyneBexUpdaterMain.LOGFILE_NAME = logfileName;

            return true;
        }

        static bool ParseCommandArgs(string[] args)
        {
            if (args.Length > 0)
            {
                // create command line parser
                CommandLineParser Parser = new CommandLineParser(args);

                // check if the automatic mode is activated (deprecated)
                if ((Parser[CommonStrings.COMMAND_AUTOMATICMODE_LONG] != null) ||
                    (Parser[CommonStrings.COMMAND_AUTOMATICMODE_SHORT] != null))
                    FLAG_AUTOMATICMODE = true;

                // check if the silent mode is activated
                if ((Parser[CommonStrings.COMMAND_SILENTMODE_LONG] != null) ||
                    (Parser[CommonStrings.COMMAND_SILENTMODE_SHORT] != null))
                    FLAG_SILENTMODE = FLAG_AUTOMATICMODE;

                // check if a log file is defined
                if (Parser[CommonStrings.COMMAND_LOGFILE_LONG] != null)
                {
                    // abort if the logfile name is not valid
                    if (!ParseLogfileName(Parser[CommonStrings.COMMAND_LOGFILE_LONG]))
                        return false;
                }
                else if (Parser[CommonStrings.COMMAND_LOGFILE_SHORT] != null)
                {
                    // abort if the logfile name is not valid
                    if (!ParseLogfileName(Parser[CommonStrings.COMMAND_LOGFILE_SHORT]))
                        return false;
                }

                // check for help arguments
                if ((Parser[CommonStrings.COMMAND_HELP_LONG] != null) ||
                    (Parser[CommonStrings.COMMAND_HELP_SHORT1] != null) ||
                    (Parser[CommonStrings.COMMAND_HELP_SHORT2] != null))
                    return false;
            }

            return true;
        }

        #endregion

        #region public methods

        public static void Print(string msg)
        {
            Print(msg, true);
        }

        public static void Print(string msg, bool writeToLogfile)
        {
            // write to logfile if we should
            if (writeToLogfile)
            {
                // write to logfile
                System.IO.FileStream LogFile = System.IO.File.Open(LOGFILE_NAME,
                    System.IO.FileMode.Append, System.IO.FileAccess.Write,
                    System.IO.FileShare.None);
                System.IO.StreamWriter LogFileStreamWriter =
                    new System.IO.StreamWriter(LogFile);


                LogFileStreamWriter.Write(msg);


                LogFileStreamWriter.Close();
                LogFile.Close();
            }

            // skip the output if we don't want console output
            if (FLAG_SILENTMODE)
                return;

            System.Console.Write(msg);
        }

        public static void PrintLine(string msg)
        {
            PrintLine(msg, true);
        }

        public static void PrintLine(string msg, bool writeToLogfile)
        {
            // write to console
            Print(msg + Environment.NewLine, writeToLogfile);
        }

        public static void PrintException(Exception e)
        {
            // skip the output if we don't want console output
            if (FLAG_SILENTMODE)
                return;

            // output error/exception message
            PrintLine(
                "- Unhandled Exception ---------------------------------------------------------");
            PrintLine("An unhandled exception occured while running the BrilaDex updater:");
            PrintLine("");
            PrintLine("Message:");
            PrintLine(e.Message);
            PrintLine("");

            // print exception stack (if any inner exceptions occurred)
            PrintLine("Exception stack:");
            Exception Cause = e.InnerException;
            while (Cause != null)
            {
                Print(Cause.Message + " <= ");
                Cause = Cause.InnerException;
            }
            PrintLine("0");
            PrintLine("");

            PrintLine("Stack trace:");
            PrintLine(e.StackTrace);
            PrintLine(
                "-------------------------------------------------------------------------------");
        }

        #endregion

        #region entry point

        /// <summary>
        /// Entry point of the application
        /// </summary>
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        [MTAThread]
        public static int Main(string[] args)
        {
            // change the current working directory to the program execution directory
            Directory.SetCurrentDirectory(
                Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));



            // parse command lines
            if (!ParseCommandArgs(args))
            {
                PrintHelp();
                return 0;
            }

            // print console header
            System.Console.WriteLine(CommonStrings.CONSOLE_HEADER);
            PrintLine("");
            PrintLine("=== [" + DateTime.Now.ToShortDateString() + " " +
                DateTime.Now.ToLongTimeString() + "] Start CyneBex updating " +
                "process ===");

            // run the auto update
            DoUpdate();

            PrintLine("=== [" + DateTime.Now.ToShortDateString() + " " +
                DateTime.Now.ToLongTimeString() + "] CyneBex updating process " +
                "finished ===");

            // successful
            return 0;
        }

        #endregion
    }
}
