/*
 * Entry point that chooses how the server runs. Main sets the working directory to the
 * executable's folder and parses the command line into the two static flags. It then either hands
 * a service object to the service controller or runs the console host and returns that host's exit
 * code. An unknown start type or any help option makes parsing return false, and in both cases
 * Main prints the help text and exits with 0. With no arguments the flags keep their defaults:
 * service mode and a null configuration name.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Reflection;

using CyneBex.Resources;

namespace CyneBex
{
    /// <summary>
    /// Main class for service handling.
    /// </summary>
    internal class CyneBexStart
    {
        #region Z [Instance | Private] Fields

        /// <summary>
        /// Null means no configuration name was given. The value is passed unchanged to whichever
        /// host is started.
        /// </summary>
        private static string FLAG_CONFIGURATION_NAME = null;
        private static bool FLAG_START_AS_SERVICE     = true;

        #endregion

        #region [Local Logic] - Main / Commandline handling

        private static void PrintCommandLineError(String errorMessage)
        {
            Console.WriteLine("[ERROR] " + errorMessage);
            Console.WriteLine();
        }

        private static void PrintHelp()
        {
            Console.WriteLine(CommonStrings.CONSOLE_HEADER);
            Console.WriteLine();
            Console.WriteLine(CommonStrings.HELPTEXT);
        }

        /// <summary>
        /// The comparison ignores case under the current culture, so "Console" also selects console
        /// mode. Any other value prints an error and returns false, which makes Main show the help.
        /// </summary>
        private static bool ParseStartType(String starttype)
        {
            if (starttype.Equals(CyneBex.Resources.CommonStrings.VALUE_STARTTYPE_AS_CONSOLE, StringComparison.CurrentCultureIgnoreCase))
            {
                FLAG_START_AS_SERVICE = false;
            }
            else if (starttype.Equals(CyneBex.Resources.CommonStrings.VALUE_STARTTYPE_AS_SERVICE, StringComparison.CurrentCultureIgnoreCase))
            {
                FLAG_START_AS_SERVICE = true;
            }
            else
            {
                PrintCommandLineError("Wrong syntax for starttype: Unknown starttype '" + starttype + "'.");
                return false;
            }

            return true;
        }

        private static bool ParseConfigurationName(String configurationName)
        {
            FLAG_CONFIGURATION_NAME = configurationName;
            return true;
        }

        /// <summary>
        /// The long option name is checked before the short one, so when both are present only the
        /// long option's value is used. A null from the parser is treated as an absent option.
        /// </summary>
        private static bool ParseCommandArgs(string[] args)
        {
            if (args.Length > 0)
            {
                CommandLineParser parser = new CommandLineParser(args);
                // Parse Start-Type
                if (parser[CyneBex.Resources.CommonStrings.COMMAND_STARTTYPE_LONG] != null)
                {
                    if (!ParseStartType(parser[CyneBex.Resources.CommonStrings.COMMAND_STARTTYPE_LONG])) return false;
                }
                else if (parser[CyneBex.Resources.CommonStrings.COMMAND_STARTTYPE_SHORT] != null)
                {
                    if (!ParseStartType(parser[CyneBex.Resources.CommonStrings.COMMAND_STARTTYPE_SHORT])) return false;
                }

                if (parser[CyneBex.Resources.CommonStrings.COMMAND_CONFIGURATION_NAME_LONG] != null)
                {
                    if (!ParseConfigurationName(parser[CyneBex.Resources.CommonStrings.COMMAND_CONFIGURATION_NAME_LONG])) return false;
                }
                else if (parser[CyneBex.Resources.CommonStrings.COMMAND_CONFIGURATION_NAME_SHORT] != null)
                {
                    if (!ParseConfigurationName(parser[CyneBex.Resources.CommonStrings.COMMAND_CONFIGURATION_NAME_SHORT])) return false;
                }

                // Process Special Commands
                if (parser[CyneBex.Resources.CommonStrings.COMMAND_HELP_LONG] != null ||
                    parser[CyneBex.Resources.CommonStrings.COMMAND_HELP_SHORT1] != null ||
                    parser[CyneBex.Resources.CommonStrings.COMMAND_HELP_SHORT2] != null)
                {
                    // Help is checked after the other options, so a bad start type reports its
                    // error first. Valid options combined with help still set the flags but return
                    // false.
                    return false;
                }
            }


            return true;
        }

        [MTAThread]
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        public static int Main(string[] args)
        {
            // Relative file names used later, such as the logging configuration and the error-log
            // file, then resolve next to the executable, wherever the process was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            
            if(!ParseCommandArgs(args))
            {
                PrintHelp();
                return 0;   
            }

            if(FLAG_START_AS_SERVICE) 
            {
                // ServiceBase.Run blocks until the service stops, and Main then falls through to
                // return 0.
                ServiceBase.Run (new CyneBexService(FLAG_CONFIGURATION_NAME));
            }
            else
            {
                CyneBexConsole consoleHost = new CyneBexConsole(FLAG_CONFIGURATION_NAME);
                return consoleHost.Run();
            }

            return 0;
        }

        #endregion
    }
}
