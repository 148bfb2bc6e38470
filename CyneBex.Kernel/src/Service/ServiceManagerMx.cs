using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Deployment;
using CyneBex.Kernel.Logging;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using CyneBex.Resources;

namespace CyneBex.Kernel.Service
{
    /// <summary>
    /// This class holds all activateable service instances inside theCyneBex kernel.
    /// It will subsist registered service objects corresponding to their names while using
    /// the IRegistry interface of CyneBex.
    /// </summary>
    internal class ServiceManagerMx : IRegistryMx<ServiceMx, ServiceManagerMx>,
                                      IManagerMx<ServiceMx>,
                                      IServiceManager
    {
        /// <summary>
        /// The regex pattern to determine if a name string is a valid service name.
        /// Syntax: [any text]:[any text (including :)]=[any text]
        /// </summary>
        private Regex m_ServiceNamePattern = new Regex(CommonStrings.REGEX_SERVICE_NAME);

        /// <summary>
        /// Creates and initializes a new instance of the service manager.
        /// </summary>
        public ServiceManagerMx()
        {
        }

        /// <summary>
        /// This method will handle service start while the dependency checks is valid.
        /// </summary>
        /// <param name="service"> The service to start.</param>
        /// <returns> A boolean flag wether the service could be started or not.</returns>
        private Boolean StartServiceWithDependencyCheck(ServiceMx service)
        {
            /* Look up all required dependent services */
            foreach (ServiceDependency dependency in service.GetDependencies())
            {
                // Dependencies are resolved by name in this registry only.
                ServiceMx currentDependentService = this.GetObject(dependency.serviceName);

                if (dependency.isRequired)
                {
                    if (currentDependentService == null)
                    {
                        Logger.Log(@"Not able to start service '{0}': The required service '{1}' has not been found.",
                                   new Object[] { service.GetServiceName(), dependency.serviceName },
                                   ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY);
                        return false;
                    }
                    // A required service must be in the STARTED state; being created is not
                    // enough.
                    if (currentDependentService.GetServiceState() != EServiceState.STARTED)
                    {
                        Logger.Log(@"Not able to start service '{0}': The required service '{1}' has not been started.",
                                   new Object[] { service.GetServiceName(), dependency.serviceName },
                                   ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY);
                        return false;
                    }
                }
                else
                {
                    // Optional dependencies only produce warnings and never block the start.
                    if (currentDependentService == null)
                    {
                        Logger.Log(@"Dependency error for service '{0}': The service '{1}' has not been found.",
                                   new Object[] { service.GetServiceName(), dependency.serviceName },
                                   ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY);
                    }
                    else if (currentDependentService.GetServiceState() != EServiceState.STARTED)
                    {
                        Logger.Log(@"Dependency error for service '{0}': The service '{1}' has not been started.",
                                   new Object[] { service.GetServiceName(), dependency.serviceName },
                                   ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY);
                    }
                }
            }
            // Only exceptions from creation reach this handler. Lifecycle failures set the NULL
            // state instead of throwing, so true can still be returned.
            try
            {
                /* Create and start this service */
                service.CreateService();
                service.StartService();
                return true;
            }
            catch (Exception e)
            {
                /* Catch an exception when starting this service and log an error, since we won't
                 * start any services which dependes on this service afterwards. */
                Logger.Log(@"An exception occured while trying to start service '{0}'.",
                               new Object[] { service.GetServiceName() },
                               ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY, e);

            }
           return false;
        }

        /// <summary>
        /// Returns a list of strings to resolve dependencies for the given service.
        /// </summary>
        /// <param name="serviceToUndeploy"> The service to resolve dependencies for.</param>
        /// <param name="dependencyList"> The initial dependency list.</param>
        private List<string> GetDependencyList(ServiceMx serviceToUndeploy, List<String> dependencyList)
        {
            if (serviceToUndeploy != null)
            {
                // A name already in the list is moved to the end, and its dependents are not
                // scanned again. This also stops recursion on cycles.
                if (dependencyList.Contains(serviceToUndeploy.GetServiceName()))
                {
                    dependencyList.Remove(serviceToUndeploy.GetServiceName());
                    dependencyList.Add(serviceToUndeploy.GetServiceName());
                }
                else
                {
                    // Dependents are inserted at the front so they come before what they depend
                    // on. For example, if B requires A, starting from an empty list for A gives
                    // [B, A], so B is stopped first.
                    dependencyList.Insert(0, serviceToUndeploy.GetServiceName());

                    /* Gather all services */
                    ServiceMx[] allServices = this.GetAllObjects();
                    foreach(ServiceMx currentService in allServices)
                    {
                        if (!currentService.Equals(serviceToUndeploy))
                        {
                            foreach(ServiceDependency currentDependency in currentService.GetDependencies())
                            {
                                // Only required dependencies pull a service into the stop list.
                                if (currentDependency.serviceName.Equals(serviceToUndeploy.GetServiceName())
                                    && currentDependency.isRequired)
                                {
                                    dependencyList = GetDependencyList(currentService, dependencyList);
                                }
                            }
                        }
                    }
                }
            }
            return dependencyList;
        }

        /// <summary>
        /// Creates a set of service instances for the CyneBex kernel which would be needed
        /// initially to work.
        /// </summary>
        public void CreateBasicServiceInstances()
        {
            // The order is service manager, then deployment manager, then logging wrapper, each
            // hosted in the kernel appdomain.
            ServiceMx serviceManagerService
                = this.Create(CommonStrings.DEFAULT_SERVICEMANAGER_SERVICENAME);
            // The manager registers itself as a service, so other services can receive it by
            // injection.
            serviceManagerService.SetClazz(this.GetType().FullName);
            serviceManagerService.SetSearchKernelScope(true);
            serviceManagerService.SetServiceName(CommonStrings.DEFAULT_SERVICEMANAGER_SERVICENAME);
            serviceManagerService.SetTargetAppDomain(
                AppDomainManagerMx.GetInstance().GetKernelAppDomain());
            serviceManagerService.CreateService();
            serviceManagerService.StartService();

            ServiceMx deploymentManagerService
                = this.Create(CommonStrings.DEFAULT_DEPLOYMENTMANAGER_SERVICENAME);
            deploymentManagerService.SetClazz(DeploymentManagerMx.GetInstance().GetType().FullName);
            deploymentManagerService.SetSearchKernelScope(true);
            deploymentManagerService.SetServiceName(CommonStrings.DEFAULT_DEPLOYMENTMANAGER_SERVICENAME);
            deploymentManagerService.SetTargetAppDomain(
                AppDomainManagerMx.GetInstance().GetKernelAppDomain());
            deploymentManagerService.CreateService();
            deploymentManagerService.StartService();

            ServiceMx loggingServiceWrapper
                = this.Create(CommonStrings.DEFAULT_LOGGINGSERVICEWRAPPER_SERVICENAME);
            loggingServiceWrapper.SetClazz(typeof(LoggingServiceWrapper).FullName);
            loggingServiceWrapper.SetSearchKernelScope(true);
            loggingServiceWrapper.SetServiceName(CommonStrings.DEFAULT_LOGGINGSERVICEWRAPPER_SERVICENAME);
            loggingServiceWrapper.SetTargetAppDomain(
                AppDomainManagerMx.GetInstance().GetKernelAppDomain());
            loggingServiceWrapper.CreateService();
            loggingServiceWrapper.StartService();
        }

        /// <summary>
        /// Stops and destroys all registered basic service instances of the CyneBex kernel.
        /// </summary>
        public void DestroyBasicServiceInstances()
        {
            ServiceMx serviceManagerService = this.GetObject(CommonStrings.DEFAULT_SERVICEMANAGER_SERVICENAME);
            if (serviceManagerService != null)
            {
                // Each service is stopped, destroyed and then unregistered through Destroy, which
                // also disposes the container.
                serviceManagerService.StopService();
                serviceManagerService.DestroyService();
                this.Destroy(CommonStrings.DEFAULT_SERVICEMANAGER_SERVICENAME);
            }

            ServiceMx deploymentManagerService = this.GetObject(CommonStrings.DEFAULT_DEPLOYMENTMANAGER_SERVICENAME);
            if (deploymentManagerService != null)
            {
                deploymentManagerService.StopService();
                deploymentManagerService.DestroyService();
                this.Destroy(CommonStrings.DEFAULT_DEPLOYMENTMANAGER_SERVICENAME);
            }

            ServiceMx loggingServiceWrapper = this.GetObject(CommonStrings.DEFAULT_LOGGINGSERVICEWRAPPER_SERVICENAME);
            if (loggingServiceWrapper != null)
            {
                loggingServiceWrapper.StopService();
                loggingServiceWrapper.DestroyService();
                this.Destroy(CommonStrings.DEFAULT_LOGGINGSERVICEWRAPPER_SERVICENAME);
            }
        }

        /// <summary>
        /// This method will start the service surrounded by the given service name inside
        /// the appropriate appdomain.
        /// </summary>
        /// <param name="serviceName"> The service name to start.</param>
        public void StartService(String serviceName)
        {
            ServiceMx currentService = this.GetObject(serviceName);
            // An unknown name starts nothing. After a successful start, one pass retries every
            // service still in the NULL state, so services that were waiting on this one can
            // start. Services that depend on a service retried later in the same pass are not
            // picked up.
            if (currentService != null && StartServiceWithDependencyCheck(currentService))
            {
                ServiceMx[] allServices = this.GetAllObjects();
                foreach(ServiceMx service in allServices)
                {
                    if (service.GetServiceState() == EServiceState.NULL
                        && !service.GetServiceName().Equals(serviceName))
                    {
                        StartServiceWithDependencyCheck(service);
                    }
                }
            }
        }

        /// <summary>
        /// This method will stop the service surrounded by the given service name inside the
        /// appropriate appdomain.
        /// </summary>
        /// <param name="serviceName"> The service name to stop.</param>
        public void StopService(String serviceName)
        {
            ServiceMx toStop = this.GetObject(serviceName);
            // The list starts empty, so the services that require this one are gathered and come
            // first; an unknown name gives an empty list.
            List<String> dependencies = GetDependencyList(toStop, new List<string>());
            foreach (String currentDependencyService in dependencies)
            {
                ServiceMx currentService = GetObject(currentDependencyService);
                if (currentService != null)
                {
                    // Only services in the STARTED state are stopped and destroyed. Services in
                    // any other state are left as they are.
                    if (currentService.GetServiceState() == EServiceState.STARTED)
                    {
                        currentService.StopService();
                        currentService.DestroyService();
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates a new service instance for the CyneBex kernel.
        /// </summary>
        /// <param name="name"> The name of the service to create.</param>
        /// <returns> The service instance to configure.</returns>
        public ServiceMx Create(String name)
        {
            // The name must match the '<domain>:<service-class>=<service-name>' pattern.
            if (!m_ServiceNamePattern.IsMatch(name))
            {
                throw new Exception("No valid service name provided. Expected '<domain>:<service-class>=<service-name>' got '" + name + "'.");
            }

            // Registering a name twice throws, and the existing container is left unchanged.
            if (GetObject(name) != null)
            {
                throw new Exception("There is already a service registered with the name '" + name + "'.");
            }

            Logger.Log(@"Creating CyneBex service instance '{0}'.", new Object[] { name }, ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);

            /* Create and register a service 'container'. Please note that the actual service instance
             * may not be created inside the CyneBex kernel. */
            ServiceMx newService = new ServiceMx();
            // Only the container is registered here; the actual instance is created later by
            // CreateService.
            this.Register(name, newService);

            return newService;
        }

        /// <summary>
        /// Destroys a service instance in the CyneBex kernel.
        /// </summary>
        /// <param name="name"> The service instance name to destroy.</param>
        public void Destroy(String name)
        {
            Logger.Log(@"Destroying CyneBex service instance '{0}'.", new Object[] { name }, ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY);
            ServiceMx service = this.GetObject(name);
            if (service != null)
            {
                // The service is unregistered before disposal, so lookups made during teardown no
                // longer find it.
                this.Unregister(name);
                service.Dispose();
            }
        }

        /// <summary>
        /// Returns the service instance for the given service name
        /// </summary>
        public Object GetService(String serviceName)
        {
            ServiceMx service = this.GetObject(serviceName);
            if (service != null)
            {
                // This returns the remote proxy, which is null until the service has been created,
                // and an unknown name also yields null.
                return service.GetRemoteProxy();
            }
            return null;
        }
    }
}
