namespace CyneBex.Resources {
// INCLUDES ######################################################################################


// PUBLIC CLASSES AND INTERFACES #################################################################

    /**
     * This class holds all common strings of the ZIPDeployer plugin.
     */
    internal class CommonStrings {

    // PUBLIC CONSTRUCTORS ###########################################################################

        /**
         * The constructor of this class.
         */
        public CommonStrings() {
        }

    // PUBLIC VARIABLES  #############################################################################

        /**
         * The default category for ZIPDeployer log entries.
         */
        public static string DEFAULT_LOG_CATEGORY = "ZIPDeployer";
    }

}
