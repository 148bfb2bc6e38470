/*
 * Holds the static strings the updater prints and parses: the console banner, the help text, the
 * default log file name, the update feed address and the command-line option names. These are
 * static fields, not constants, so their initializers run in textual order on first use. HELPTEXT
 * reads DEFAULT_LOGFILE, which must stay declared above it. CONSOLE_HEADER pulls in the version
 * string from Version.
 */
using System.IO;
using System.Reflection;

namespace CyneBex.Resources
{
    class CommonStrings
    {
        #region public constants
        
        public static string APP_NAME = @"CyneBex Updater";
        public static string APP_COPYRIGHT = @"(c) 2008, 2009 BrilaDex Development Team";
        public static string APP_LICENSE = @"Released under the GNU Affero GPL and GNU Lesser GPL";
        public static string APP_CODENAME = @"Aurvandill";

        public static string CONSOLE_HEADER = @" -----  " + APP_NAME + " " + Updater.Version._VERSION + " (" + APP_CODENAME + ")" + 
            "\n| /-> | " + APP_COPYRIGHT +
            "\n| \\__ | " + APP_LICENSE +
            "\n -----  =======================================================================";

        /// <summary>
        /// This is a relative name. Main first sets the working directory to the program's folder,
        /// so the log is written next to the executable unless /logfile gives another name.
        /// </summary>
        public static string DEFAULT_LOGFILE = @"cynebex.updater.log";

        public static string URI_UPDATE_XML = @"http://updates.example/update.xml";

        /// <summary>
        /// The executable name comes from the running assembly's path, so the usage lines show
        /// whatever the file is actually called.
        /// </summary>
        public static string HELPTEXT = "Usage:\n\n" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + 
            "\n\t[/help | /h | /?]" +
            "\n\t[/silent | /s]" +
            "\n\t[/yes-to-all | /y]" +
            "\n\t[[/logfile | /l] = <logfile-name>]" +
            "\n\nDescription:\n" +
            "\n/help\t\tShows this message" +
            "\n/silent\t\t[default: off]:" +
            "\n\t\tStart the CyneBex updater in silent mode." +
            "\n\t\tIn silent mode, the updater will not produce any log or" +
            "\n\t\tconsole output." +
            "\n\t\tSilent mode is only available if the automatic mode has" +
            "\n\t\tbeen turned on." +
            "\n/yes-to-all\t[default: off]:" +
            "\n\t\tThis will answer all questions during the update process" +
            "\n\t\twith \"yes\". This is usually used for an automated updating" +
            "\n\t\tprocess." +
            "\n/logfile\t[default: " + DEFAULT_LOGFILE + "]:" +
            "\n\t\tThis will set the logfile for the updater" +
            "\n\nExamples:\n" +
            "\nStart CyneBex updater in silent mode:" +
            "\n\t" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) +
            " /s /y\n" +
            "\nStart CyneBex updater in the automatic update mode:" +
            "\n\t" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + " /y" +
            "\nStart CyneBex updater with a different logfile:" +
            "\n\t" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + " /l=updater.log";

        /// <summary>
        /// Option keys are given without the slash and looked up in CommandLineParser by
        /// ParseCommandArgs. Each long form has one or two short aliases.
        /// </summary>
        public static string COMMAND_HELP_LONG = @"help";
        public static string COMMAND_HELP_SHORT1 = @"h";
        public static string COMMAND_HELP_SHORT2 = @"?";

        public static string COMMAND_SILENTMODE_LONG = @"silent";
        public static string COMMAND_SILENTMODE_SHORT = @"s";

        public static string COMMAND_AUTOMATICMODE_LONG = @"yes-to-all";
        public static string COMMAND_AUTOMATICMODE_SHORT = @"y";

        public static string COMMAND_LOGFILE_LONG = @"logfile";
        public static string COMMAND_LOGFILE_SHORT = @"l";

        #endregion
    }
}
