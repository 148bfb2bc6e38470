namespace CyneBex.Kernel.Service
{
    /// <summary>
    /// Description: Defines the state of a NService
    /// </summary>	
    internal enum EServiceState
    {
        /// <summary>
        /// NULL is the first member and so the default value of an uninitialised field.
        /// </summary>
        NULL,
        CREATED,
        STARTED,
        STOPPED,
        DESTROYED
    }
}
