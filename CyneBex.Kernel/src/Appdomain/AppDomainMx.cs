using System;
using System.IO;
using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Service;

namespace CyneBex.Kernel.Appdomain
{
    /// <summary>
    /// Stands for one appdomain of the CyneBex kernel. Every call is carried out inside the
    /// appdomain by the AppDomainProxy made there.
    /// </summary>
    internal class AppDomainMx : IDisposableMx, IAppDomain
    {
        /// <summary>
        /// The appdomain itself.
        /// </summary>
        private AppDomain m_AppDomain;

        /// <summary>
        /// The proxy inside the appdomain, which carries out all calls there.
        /// </summary>
        private AppDomainProxy m_AppDomainProxy;

        /// <summary>
        /// The appdomain this one was deployed under.
        /// </summary>
        private IAppDomain m_ParentAppDomain;

        /// <summary>
        /// The kernel's own appdomain is never unloaded.
        /// </summary>
        private bool m_IsKernelAppDomain;

        /// <summary>
        /// Creates a new appdomain of the given name, or stands for the kernel's own appdomain
        /// when isKernelAppDomain is set. The interceptor hook is handed to the appdomain, so its
        /// service proxies ask the kernel's interceptors.
        /// </summary>
        /// <param name="name"> The name of the appdomain.</param>
        /// <param name="isKernelAppDomain"> True for the appdomain the kernel runs in.</param>
        public AppDomainMx(String name, bool isKernelAppDomain)
        {
            m_IsKernelAppDomain = isKernelAppDomain;
            if (isKernelAppDomain)
            {
                m_AppDomain = AppDomain.CurrentDomain;
                m_AppDomainProxy = new AppDomainProxy();
            }
            else
            {
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                m_AppDomain = AppDomain.CreateDomain(name, null, setup);
                m_AppDomainProxy = (AppDomainProxy)m_AppDomain.CreateInstanceAndUnwrap(
                    typeof(AppDomainProxy).Assembly.FullName, typeof(AppDomainProxy).FullName);
            }
            m_AppDomainProxy.SetInterceptorHook(new InterceptorHookMx());
        }

        /// <summary>
        /// Lets the appdomain's probing reach the folder of the given file, relative to its
        /// application base where the folder lies below it, then loads the assembly by name.
        /// </summary>
        private void LoadFromFolder(FileInfo fileInfo)
        {
            string applicationBase = m_AppDomain.BaseDirectory;
            string folder = fileInfo.DirectoryName;
            if (folder.StartsWith(applicationBase))
            {
                folder = folder.Substring(applicationBase.Length).TrimStart(Path.DirectorySeparatorChar);
            }
            if (folder.Length > 0)
            {
                m_AppDomain.AppendPrivatePath(folder);
            }
            m_AppDomainProxy.Load(fileInfo);
        }

        public void SetParentAppDomain(IAppDomain parentAppDomain)
        {
            m_ParentAppDomain = parentAppDomain;
        }

        public IAppDomain GetParentAppDomain()
        {
            return m_ParentAppDomain;
        }

        public void AddStaticLib(FileInfo staticLib)
        {
            LoadFromFolder(staticLib);
        }

        /// <summary>
        /// Does nothing: an assembly leaves an appdomain only when the appdomain is unloaded.
        /// </summary>
        public void RemoveStaticLib(FileInfo staticLib)
        {
        }

        public void LoadAssembly(FileInfo fileInfo)
        {
            LoadFromFolder(fileInfo);
        }

        public string[] GetLoadedAssemblies()
        {
            return m_AppDomainProxy.GetLoadedAssemblies();
        }

        public bool HasType(string clazz, string assemblyVersion)
        {
            return m_AppDomainProxy.HasType(clazz, assemblyVersion);
        }

        public ServiceAttribute[] CreateTypeInstance(string clazz, string[] typeNames, object[] values, string instanceName)
        {
            return m_AppDomainProxy.CreateTypeInstance(clazz, typeNames, values, instanceName);
        }

        public void DestroyTypeInstance(string instanceName)
        {
            m_AppDomainProxy.DestroyTypeInstance(instanceName);
        }

        public void CallInstanceMethod(string instanceName, string methodName, string[] typeNames, object[] values)
        {
            m_AppDomainProxy.CallMethod(instanceName, methodName, typeNames, values);
        }

        public void InjectAttribute(string instanceName, string attributeName, string typeName, object value)
        {
            m_AppDomainProxy.InjectAttribute(instanceName, attributeName, typeName, value);
        }

        public object GetRemoteProxyInstance(string instanceName)
        {
            return m_AppDomainProxy.GetRemoteProxyInstance(instanceName);
        }

        /// <summary>
        /// Unloads the appdomain, unless it is the kernel's own.
        /// </summary>
        protected override void DoCleanupManagedResources()
        {
            if (!m_IsKernelAppDomain)
            {
                AppDomain.Unload(m_AppDomain);
            }
        }

        protected override void DoCleanupUnmanagedResources()
        {
        }
    }
}
