using System;

namespace CyneBex.Kernel.Configuration
{
    /// <summary>
    /// Description: Provides access to all configuration elements relevant to deployment scanner configuration
    /// </summary>	
    internal struct DeploymentScannerConfiguration
    {
        /// <summary>
        /// Used only to name the scanner in error messages.
        /// </summary>
        public String name;
        public String targetDir;
        /// <summary>
        /// Passed to the scanner unchanged as its scan interval.
        /// </summary>
        public int searchInterval;
        public bool searchRecursive;
    }
}
