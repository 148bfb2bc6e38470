using System;

namespace CyneBex.Kernel.Aop
{
    /// <summary>
    /// Description: The interceptor hook handed to every appdomain. It crosses appdomains by
    /// reference and asks the kernel's interceptor manager.
    /// </summary>
    internal class InterceptorHookMx : MarshalByRefObject, IInterceptorHook
    {
        public Boolean CallInterceptor(Invocation invocation)
        {
            return InterceptorManagerMx.GetInstance().CallInterceptor(invocation);
        }
    }
}
