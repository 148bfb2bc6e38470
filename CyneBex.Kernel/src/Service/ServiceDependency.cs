using System;

namespace CyneBex.Kernel.Service
{
    /// <summary>
    /// Description: Defines a service dependency.
    /// </summary>	
    public struct ServiceDependency
    {
        /// <summary>
        /// A struct, so assigning it copies both fields.
        /// </summary>
        public String serviceName;
        public bool isRequired;
    }
}
