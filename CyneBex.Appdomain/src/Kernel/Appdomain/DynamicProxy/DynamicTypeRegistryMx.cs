using System;

namespace CyneBex.Kernel.Appdomain.DynamicProxy {
    /// <summary>
    /// Used to access dynamic types without the cost of type lookup / load
    /// </summary>
    internal class DynamicTypeRegistryMx : IRegistryMx<Type, DynamicTypeRegistryMx> {
    }
}
