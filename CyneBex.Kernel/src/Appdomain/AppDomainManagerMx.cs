using System;
using System.Collections.Generic;
using System.IO;
using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Appdomain
{
    /// <summary>
    /// Holds the kernel's base appdomains and one appdomain for each deployed file, registered
    /// under the file's full name. Every appdomain it makes gets the static libs.
    /// </summary>
    internal class AppDomainManagerMx : IRegistryMx<AppDomainMx, AppDomainManagerMx>,
                                        IManagerMx<AppDomainMx>
    {
        /// <summary>
        /// The static libs, kept for every appdomain made later.
        /// </summary>
        private List<FileInfo> m_StaticLibs = new List<FileInfo>();

        /// <summary>
        /// The appdomain the kernel itself runs in.
        /// </summary>
        private AppDomainMx m_KernelAppDomain;

        /// <summary>
        /// The appdomain that deployed files belong to.
        /// </summary>
        private AppDomainMx m_MainDeploymentAppDomain;

        /// <summary>
        /// Makes a new appdomain with all static libs loaded.
        /// </summary>
        private AppDomainMx CreateAppDomain(String name, bool isKernelAppDomain)
        {
            Logger.Log(@"Creating appdomain '{0}'.", new Object[] { name }, ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            AppDomainMx appDomain = new AppDomainMx(name, isKernelAppDomain);
            for (int i = 0; i < m_StaticLibs.Count && !isKernelAppDomain; i++)
            {
                appDomain.AddStaticLib(m_StaticLibs[i]);
            }
            return appDomain;
        }

        /// <summary>
        /// Adds a static lib for every appdomain made from now on.
        /// </summary>
        public void AddStaticLib(FileInfo staticLib)
        {
            m_StaticLibs.Add(staticLib);
        }

        public void CreateBaseAppDomains()
        {
            m_KernelAppDomain = CreateAppDomain(CommonStrings.APPDOMAIN_BASIC_KERNELAPPDOMAIN, true);
            m_MainDeploymentAppDomain = CreateAppDomain(CommonStrings.APPDOMAIN_BASIC_MAINDEPLOYMENTAPPDOMAIN, false);
        }

        public void DestroyBaseAppDomains()
        {
            if (m_MainDeploymentAppDomain != null)
            {
                m_MainDeploymentAppDomain.Dispose();
                m_MainDeploymentAppDomain = null;
            }
            if (m_KernelAppDomain != null)
            {
                m_KernelAppDomain.Dispose();
                m_KernelAppDomain = null;
            }
        }

        public AppDomainMx GetKernelAppDomain()
        {
            return m_KernelAppDomain;
        }

        public AppDomainMx GetMainDeploymentAppDomain()
        {
            return m_MainDeploymentAppDomain;
        }

        /// <summary>
        /// Returns the appdomain in which the class of the given assembly version is loaded: the
        /// given appdomain, its parents, then the other appdomains. The kernel's appdomain is
        /// searched only when searchKernelScope is set, and then first: the kernel's assembly
        /// reaches every appdomain with the kernel objects that cross to it, but the kernel's
        /// classes belong to the kernel's singletons.
        /// </summary>
        public IAppDomain GetTargetAppDomainByClazz(String clazz, IAppDomain targetAppDomain, String assemblyVersion, bool searchKernelScope)
        {
            List<IAppDomain> appDomains = new List<IAppDomain>();
            appDomains.Add(m_KernelAppDomain);
            for (IAppDomain current = targetAppDomain; current != null; current = current.GetParentAppDomain())
            {
                appDomains.Add(current);
            }
            appDomains.AddRange(GetAllObjects());

            foreach (IAppDomain appDomain in appDomains)
            {
                if (appDomain != null && (searchKernelScope || appDomain != m_KernelAppDomain)
                    && appDomain.HasType(clazz, assemblyVersion))
                {
                    return appDomain;
                }
            }
            throw new Exception("Not able to find the class '" + clazz + "' in any appdomain.");
        }

        /// <summary>
        /// Creates the appdomain for the deployed file of the given name.
        /// </summary>
        public AppDomainMx Create(String name)
        {
            AppDomainMx appDomain = CreateAppDomain(name, false);
            Register(name, appDomain);
            return appDomain;
        }

        /// <summary>
        /// Unloads the appdomain of the given name.
        /// </summary>
        public void Destroy(String name)
        {
            AppDomainMx appDomain = GetObject(name);
            if (appDomain != null)
            {
                Logger.Log(@"Destroying appdomain '{0}'.", new Object[] { name }, ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
                Unregister(name);
                appDomain.Dispose();
            }
        }

        protected override void DoCleanupManagedResources()
        {
            foreach (String name in GetAllKeys())
            {
                Destroy(name);
            }
            DestroyBaseAppDomains();
            base.DoCleanupManagedResources();
        }
    }
}
