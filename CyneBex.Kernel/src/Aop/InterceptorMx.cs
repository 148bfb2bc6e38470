using System;
using System.Collections.Generic;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Aop
{
    /// <summary>
    /// This class describes an interceptor of the CyneBex kernel: an IInterceptor instance inside
    /// an appdomain, asked before and after every service call that matches its filters.
    /// </summary>
    internal class InterceptorMx : IDisposableMx
    {
        /// <summary>
        /// The name of the interceptor, which is also its instance name inside the appdomain.
        /// </summary>
        private String m_InterceptorName;

        /// <summary>
        /// The appdomain of the deployed file that declares this interceptor.
        /// </summary>
        private IAppDomain m_TargetAppDomain;

        /// <summary>
        /// The class name of the IInterceptor implementation.
        /// </summary>
        private String m_Clazz;

        /// <summary>
        /// The assembly version to restrict the class search to.
        /// </summary>
        private String m_AssemblyVersion;

        /// <summary>
        /// The boolean flag to search for the class inside the kernel's appdomain too.
        /// </summary>
        private bool m_SearchKernelScope;

        private List<ClassFilter> m_ClassFilters;
        private List<MethodFilter> m_MethodFilters;

        /// <summary>
        /// The current state of this interceptor.
        /// </summary>
        private EInterceptorState m_InterceptorState;

        /// <summary>
        /// The remote proxy of the interceptor instance.
        /// </summary>
        private Object m_RemoteProxy;

        /// <summary>
        /// Creates and initializes a new instance of the CyneBex kernel interceptor container.
        /// </summary>
        public InterceptorMx()
        {
            m_ClassFilters = new List<ClassFilter>();
            m_MethodFilters = new List<MethodFilter>();
        }

        public void SetInterceptorName(String interceptorName)
        {
            m_InterceptorName = interceptorName;
        }

        public String GetInterceptorName()
        {
            return m_InterceptorName;
        }

        public void SetClazz(String clazz)
        {
            m_Clazz = clazz;
        }

        public void SetTargetAppDomain(IAppDomain appDomain)
        {
            m_TargetAppDomain = appDomain;
        }

        public void SetAssemblyVersion(String assemblyVersion)
        {
            m_AssemblyVersion = assemblyVersion;
        }

        public void SetSearchKernelScope(bool searchKernelScope)
        {
            m_SearchKernelScope = searchKernelScope;
        }

        /// <summary>
        /// Adds a filter on the class name of invocations; the class pattern is a regular
        /// expression.
        /// </summary>
        public void AddClassFilter(String classPattern, String assemblyVersion)
        {
            m_ClassFilters.Add(new ClassFilter(classPattern));
        }

        /// <summary>
        /// Adds a filter on the method name of invocations; the method pattern is a regular
        /// expression.
        /// </summary>
        public void AddMethodFilter(String methodPattern)
        {
            m_MethodFilters.Add(new MethodFilter(methodPattern));
        }

        public List<ClassFilter> GetClassFilters()
        {
            return new List<ClassFilter>(m_ClassFilters);
        }

        public List<MethodFilter> GetMethodFilters()
        {
            return new List<MethodFilter>(m_MethodFilters);
        }

        /// <summary>
        /// Creates the interceptor instance inside the appdomain that holds its class.
        /// </summary>
        public void CreateInterceptor()
        {
            m_TargetAppDomain = AppDomainManagerMx.GetInstance().GetTargetAppDomainByClazz(
                m_Clazz,
                m_TargetAppDomain,
                m_AssemblyVersion,
                m_SearchKernelScope);

            m_TargetAppDomain.CreateTypeInstance(m_Clazz, new String[0], new Object[0], m_InterceptorName);
            m_RemoteProxy = m_TargetAppDomain.GetRemoteProxyInstance(m_InterceptorName);
            m_InterceptorState = EInterceptorState.CREATED;
        }

        /// <summary>
        /// Destroys the interceptor instance inside its appdomain.
        /// </summary>
        public void DestroyInterceptor()
        {
            // Like a service in the NULL state, an interceptor that was never created has
            // nothing to destroy.
            if (m_InterceptorState != EInterceptorState.CREATED)
            {
                return;
            }
            m_InterceptorState = EInterceptorState.DESTROYED;
            m_RemoteProxy = null;
            m_TargetAppDomain.DestroyTypeInstance(m_InterceptorName);
        }

        /// <summary>
        /// Asks the interceptor instance whether the invocation may proceed. An interceptor that
        /// is not created lets every invocation proceed.
        /// </summary>
        public Boolean CallInterceptor(Invocation invocation)
        {
            if (m_InterceptorState != EInterceptorState.CREATED)
            {
                return true;
            }
            return ((IInterceptor)m_RemoteProxy).Interception(invocation);
        }

        protected override void DoCleanupManagedResources()
        {
            DestroyInterceptor();
        }

        protected override void DoCleanupUnmanagedResources()
        {
        }
    }
}
