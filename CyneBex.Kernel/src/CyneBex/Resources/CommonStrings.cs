/*
 * Holds the kernel's shared names and defaults: application identity and console banner,
 * configuration file and name, app domain and default service names, service lifecycle method
 * names, configuration keys and a default for each key. Every member is a public static field, not
 * a constant, so a value assigned at run time is seen by every reader in the process.
 */
using System;

namespace CyneBex.Resources
{
    internal class CommonStrings
    {
        public static String APP_NAME                   = "CyneBex";
        public static String APP_COPYRIGHT              = "(c) 2008, 2009 BrilaDex Development Team";
        public static String APP_LICENSE                = "Released under the GNU Affero GPL and GNU Lesser GPL";
        public static String APP_CODENAME               = "Aurvandill";
        /// <summary>
        /// Static initializers run in text order, so the banner must stay below the four fields it
        /// joins; moved above them, it would join nulls as empty text. It is built once, so later
        /// changes to APP_NAME do not reach it.
        /// </summary>
        public static String CONSOLE_HEADER             =
          " -----  " + APP_NAME + " 0.2.1493 (" + APP_CODENAME + ")\n" +
          "| /-> | " + APP_COPYRIGHT + "\n" +
          "| \\__ | " + APP_LICENSE + "\n" +
          " -----  =======================================================================";

        public static String DEFAULT_PROPERTIES_FILENAME =
            "cynebex.configuration.xml";
        public static String DEFAULT_CONFIGURATION_NAME =
            "default";

        public static String DEFAULT_LOG_CATEGORY       = "Kernel";

        public static String DEPLOYMENT_ASSEMBLY_SEARCH_PATTERN =
            "*.dll";
        /// <summary>
        /// The deployment scanner passes this pattern to Directory.GetFiles, so it watches files of
        /// every name and extension.
        /// </summary>
        public static String DEPLOYMENT_SCANNER_SEARCH_PATTERN =
            "*.*";

        public static String APPDOMAIN_BASIC_KERNELAPPDOMAIN =
            "KernelAppDomain";
        public static String APPDOMAIN_BASIC_MAINDEPLOYMENTAPPDOMAIN =
            "MainDeploymentAppDomain";

        /// <summary>
        /// These default names fit REGEX_SERVICE_NAME below: 'cynebex:services=ServiceManager'
        /// splits into the domain 'cynebex', the class 'services' and the name 'ServiceManager'.
        /// </summary>
        public static String DEFAULT_SERVICEMANAGER_SERVICENAME =
            "cynebex:services=ServiceManager";
        public static String DEFAULT_DEPLOYMENTMANAGER_SERVICENAME =
            "cynebex:services=DeploymentManager";
        public static String DEFAULT_LOGGINGSERVICEWRAPPER_SERVICENAME =
            "cynebex:services=Logger";
        /// <summary>
        /// Service names take the form "domain:class=name", for example "cynebex:services=Logger";
        /// each part is one or more word characters.
        /// </summary>
        public static String REGEX_SERVICE_NAME =
            @"[\w]+:[\w]+=[\w]+";

        public static String SERVICE_LIFECYCLEMETHOD_CREATE =
            "Create";
        public static String SERVICE_LIFECYCLEMETHOD_START =
            "Start";
        public static String SERVICE_LIFECYCLEMETHOD_STOP =
            "Stop";
        public static String SERVICE_LIFECYCLEMETHOD_DESTROY =
            "Destroy";

        public static String CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY =
            "temp-directory";
        public static String CONFIGURATION_KERNEL_STATIC_LIB_SEARCH_RECURSIVE =
            "static-lib-search-recursive";
        public static String CONFIGURATION_KERNEL_STATIC_LIB_PATH =
            "static-lib-path";
        public static String CONFIGURATION_DEPLOYMENTSCANNER_TARGET_DIR =
            "target-dir";
        public static String CONFIGURATION_DEPLOYMENTSCANNER_SCAN_INTERVAL =
            "scan-interval";
        public static String CONFIGURATION_DEPLOYMENTSCANNER_SEARCH_RECURSIVE =
            "search-recursive";

        /// <summary>
        /// Each default pairs with the key of the same name, without the '_DEFAULT' suffix, above.
        /// </summary>
        public static String CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY_DEFAULT =
            "tmp";
        public static String CONFIGURATION_KERNEL_STATIC_LIB_PATH_DEFAULT =
            "lib";
        public static Boolean CONFIGURATION_KERNEL_STATIC_LIB_SEARCH_RECURSIVE_DEFAULT =
            true;
        public static String CONFIGURATION_DEPLOYMENTSCANNER_TARGET_DIR_DEFAULT =
            "";
        /// <summary>
        /// The scanner sleeps this many milliseconds between scans. Its Start rejects any negative
        /// interval, and zero would scan without pause.
        /// </summary>
        public static Int32 CONFIGURATION_DEPLOYMENTSCANNER_SCAN_INTERVAL_DEFAULT =
            1000;
        public static Boolean CONFIGURATION_DEPLOYMENTSCANNER_SEARCH_RECURSIVE_DEFAULT =
            true;
    }
}
