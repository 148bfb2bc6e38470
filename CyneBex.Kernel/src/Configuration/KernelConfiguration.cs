using System;

namespace CyneBex.Kernel.Configuration
{
    /// <summary>
    /// Description: Provides access to all configuration elements relevant to kernel configuration
    /// </summary>	
    internal struct KernelConfiguration
    {
        public String temporaryDirectory;

        /// <summary>
        /// When null only a FATAL message is logged; startup continues.
        /// </summary>
        public String staticLibPath;
        public bool staticLibSearchRecursive;
        /// <summary>
        /// Iterated directly at startup; entries whose file does not exist are skipped.
        /// </summary>
        public String[] injectedLibs;
    }
}
