/*
 * Holds the user-facing texts along with the option names and values that CyneBexStart's
 * command-line parsing compares against. The header and help text are built once, when the class
 * is first used. They are made by concatenating the other fields, the version string and the file
 * name of the executing assembly into verbatim strings.
 */
using System;
using System.Reflection;
using System.IO;

namespace CyneBex.Resources
{
    class CommonStrings
    {
        #region Z[Public|Constants]


        #region MISC Texts

        public static string APP_NAME = "CyneBex Start Environment";
        public static string APP_COPYRIGHT = "(c) 2008, 2009 BrilaDex Development Team";
        public static string APP_LICENSE = "Released under the GNU Affero GPL and GNU Lesser GPL";
        public static string APP_CODENAME = "Aurvandill";

        /// <summary>
        /// Static initializers run in declaration order, so the APP_ fields used here must stay
        /// above this one. If they were moved below, they would still be null at this point and
        /// would concatenate as empty text.
        /// </summary>
        public static string CONSOLE_HEADER =
        @" -----  " + APP_NAME + " " + Version._VERSION + " (" + APP_CODENAME + @")
| /-> | " + APP_COPYRIGHT + @"
| \__ | " + APP_LICENSE + @"
 -----  =======================================================================";

		/// <summary>
		/// The executable's file name is inserted into the usage line and into each example, so the
		/// help always shows the assembly file's actual name.
		/// </summary>
		public static string HELPTEXT = 
		@"Usage:

" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + @"
	[/help | /h | /?]
	[[/starttype | /s] = [console | service]]
	[[/configuration | /c] = <configuration-name>]

Description:

/help		Shows this message
/starttype	console:
			Start the CyneBex server in console mode
		service [default]:
			Start the CyneBex server as Windows(TM) service
/configuration	[default: ""default""]
			Specifies the configuration-set-name which should be
			used for the CyneBex configuration.
			The default configuration-set is ""default""

Examples:

Start CyneBex in console mode with a specific configuration-set:
	" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + @" /s=console /c=ConfigSet1

Start CyneBex as Windows(TM) service with the default configuration-set:
	" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + @" /s=service";

        #endregion


        /// <summary>
        /// These are the keys passed to the command-line parser's indexer. The help text shows them
        /// with a leading slash.
        /// </summary>
        public static String COMMAND_HELP_LONG = "help";
        public static String COMMAND_HELP_SHORT1 = "h";
        public static String COMMAND_HELP_SHORT2 = "?";

        public static String COMMAND_STARTTYPE_LONG  = "starttype";
        public static String COMMAND_STARTTYPE_SHORT = "s";

        /// <summary>
        /// Matched against the start-type value with case ignored.
        /// </summary>
        public static String VALUE_STARTTYPE_AS_CONSOLE = "console";
        public static String VALUE_STARTTYPE_AS_SERVICE = "service";

        public static String COMMAND_CONFIGURATION_NAME_LONG = "configuration";
        public static String COMMAND_CONFIGURATION_NAME_SHORT = "c";

        #endregion
    }
}
