namespace CyneBex.Kernel.Aop
{
    /// <summary>
    /// Description: Defines the state of the interceptor
    /// </summary>	
    internal enum EInterceptorState
    {
        /// <summary>
        /// NULL is the first member and so the default value of an uninitialised field.
        /// </summary>
        NULL,
        CREATED,
        DESTROYED
    }
}
