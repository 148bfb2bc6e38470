using System;
using System.Collections.Generic;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Deployment;
using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Reflection;
using CyneBex.Resources;

namespace CyneBex.Kernel.Service
{
    /// <summary>
    /// This class describes all attributes of an CyneBex kernel service. A service is
    /// a bunch of classes, providing an interface and offering certain tasks inside the
    /// CyneBex kernel.
    /// </summary>
    internal class ServiceMx : IDisposableMx
    {
        /// <summary>
        /// The name of the service to visit from within the CyneBex kernel.
        /// </summary>
        private String m_ServiceName;

        /// <summary>
        /// The target appdomain to visit inside the CyneBex kernel.
        /// </summary>
        private IAppDomain m_TargetAppDomain;

        /// <summary>
        /// The class name of the class representing this service inside the given
        /// appdomain.
        /// </summary>
        private String m_Clazz;

        /// <summary>
        /// The deployment number to restrict search in the deployment repository.
        /// </summary>
        private String m_AssemblyVersion;

        /// <summary>
        /// The boolean flag to restrict search for the deployment number inside the kernels
        /// temporary directory.
        /// </summary>
        private bool m_SearchKernelScope;

        /// <summary>
        /// A list of attributes to set when instantiating this service.
        /// </summary>
        private List<ServiceAttribute> m_Attributes;

        /// <summary>
        /// A list of constructor attributes to set when constructing this service
        /// instance.
        /// </summary>
        private List<ServiceAttribute> m_ConstructorAttributes;

        /// <summary>
        /// A list of service dependency objects initialized by this service.
        /// </summary>
        private List<ServiceDependency> m_Dependencies;

        /// <summary>
        /// The current state of this service instance.
        /// </summary>
        private EServiceState m_ServiceState;

        /// <summary>
        /// The actual remote proxy instance of the service class instance
        /// of this service.
        /// </summary>
        private Object m_RemoteProxy;

        /// <summary>
        /// Creates and initializes a new instance of the CyneBex kernel service container.
        /// </summary>
        public ServiceMx()
        {
            m_Attributes = new List<ServiceAttribute>();
            m_ConstructorAttributes = new List<ServiceAttribute>();
            m_Dependencies = new List<ServiceDependency>();
        }

        /// <summary>
        /// This method will call the service lifecylce method of the given name
        /// in the defined service class inside the corresponding appdomain.
        /// </summary>
        /// <param name="lifecycleMethod"> The method name to call.</param>
        /// <param name="newServiceState"> The new service state to set when calling
        ///     the lifecycle method was successfull.</param>
        private void CallLifecycleMethod(String lifecycleMethod, EServiceState newServiceState)
        {
            // NULL means the service was never created or an earlier lifecycle call failed. Every
            // later lifecycle call is then skipped, so one failure ends the whole chain.
            if (m_ServiceState == EServiceState.NULL)
            {
                return;
            }

            try
            {
                // This invokes a parameterless method on the instance registered in the appdomain
                // under this service name.
                m_TargetAppDomain.CallInstanceMethod(m_ServiceName,
                                                     lifecycleMethod,
                                                     new String[0],
                                                     ReflectionUtils.EMPTY_OBJECTS);
                m_ServiceState = newServiceState;
            }
            catch (Exception e)
            {
                // The exception is logged as an error and swallowed. The only sign of failure
                // left for the caller is the NULL state.
                m_ServiceState = EServiceState.NULL;

                /* Log the details of the exception since we want to find out what
                 * happened */
                Logger.Log(@"An exception occured while calling the service lifecycle method '{0}' in class '{1}'.",
                           new Object[] { lifecycleMethod, m_Clazz },
                           ELogLevel.ERROR, CommonStrings.DEFAULT_LOG_CATEGORY, e);
            }
        }

        /// <summary>
        /// Injects a property attribute with the given name, type and value into the
        /// service class of this service instance.
        /// </summary>
        /// <param name="attributeName"> The name of the attribute to inject.</param>
        /// <param name="attributeType"> The type of the attribute to inject.</param>
        /// <param name="attributeValue"> The value of the attribute to inject.</param>
        /// <param name="isRequired"> A boolean flag wether it is required to inject the given
        ///     attribute inside the service class.</param>
        private void InjectAttribute(String attributeName, String attributeType, Object attributeValue, Boolean isRequired)
        {
            // The isRequired flag is not passed on to the appdomain.
            m_TargetAppDomain.InjectAttribute(m_ServiceName,
                                              attributeName,
                                              attributeType,
                                              attributeValue);
        }

        /// <summary>
        /// Adds a service attribute of the given name and value into the provided attribute
        /// list.
        /// </summary>
        /// <param name="attributeList"> The attribute list to use.</param>
        /// <param name="attributeName"> The name of the attribute.</param>
        /// <param name="attributeType"> The type of the attribute.</param>
        /// <param name="attributeValue"> The value of the attribute.</param>
        /// <param name="isRequired"> A boolean flag wether this attribute is required to
        ///     be injected.</param>
        /// <param name="isInjected"> A boolean flag wether this attribute is a service reference
        ///     to another service.</param>
        /// <param name="injectedServiceName"> The name of the service of the reference.</param>
        private void AddAttribute(List<ServiceAttribute> attributeList,
                                  String attributeName,
                                  String attributeType,
                                  String attributeValue,
                                  Boolean isRequired,
                                  Boolean isInjected,
                                  String injectedServiceName)
        {
            // An attribute with the same name is replaced. The break right after Remove ends the
            // enumeration before the modified list is enumerated again.
            foreach (ServiceAttribute currentAttribute in attributeList)
            {
                if (currentAttribute.attributeName.Equals(attributeName))
                {
                    attributeList.Remove(currentAttribute);
                    break;
                }
            }
            ServiceAttribute newAttribute = new ServiceAttribute();
            newAttribute.attributeName = attributeName;
            newAttribute.isRequired = isRequired;
            newAttribute.attributeType = attributeType;
            // Injected attributes carry a service name instead of a value, and they also register
            // a dependency on that service.
            if (isInjected)
            {
                newAttribute.isInjected = isInjected;
                newAttribute.injectedServiceName = injectedServiceName;
                AddDependency(injectedServiceName, isRequired);
            }
            else
            {
                newAttribute.attributeValue = attributeValue;
            }
            // A replaced attribute moves to the end of the list, which changes its position in the
            // constructor argument order.
            attributeList.Add(newAttribute);
        }

        /// <summary>
        /// Add a service depenency to this service instance depending on the given service
        /// object name.
        /// </summary>
        /// <param name="serviceName"> The name of the service object to depend on.</param>
        /// <param name="isRequired"> A boolean flag wether this dependency is required.</param>
        private void AddDependency(String serviceName, Boolean isRequired)
        {
            // The first registration for a name wins. If a name is added as optional and later as
            // required, it stays optional.
            foreach (ServiceDependency currentDependency in m_Dependencies)
            {
                if (String.Equals(currentDependency.serviceName, serviceName))
                {
                    return;
                }
            }
            ServiceDependency newDependency = new ServiceDependency();
            newDependency.serviceName = serviceName;
            newDependency.isRequired = isRequired;
            m_Dependencies.Add(newDependency);
        }

        /// <summary>
        /// Creates an instance of the service class and sets attributes and constructor attributes
        /// the given appdomain has to offer.
        /// </summary>
        /// <param name="targetAppDomain"> The appdomain to create the service class instance inside.</param>
        /// <returns> A list of attributes which should be set after service creation.</returns>
        private ServiceAttribute[] CreateServiceInstance(IAppDomain targetAppDomain)
        {
            List<Object> constructorAttributeValueList = new List<object>();
            List<String> constructorAttributeTypeList = new List<string>();

            // The list order decides the constructor argument order, and the type list and value
            // list stay index-aligned.
            foreach (ServiceAttribute currentConstructorAttribute in m_ConstructorAttributes)
            {
                try
                {
                    if (!currentConstructorAttribute.isInjected)
                    {
                        constructorAttributeValueList.Add(currentConstructorAttribute.attributeValue);
                        constructorAttributeTypeList.Add(
                            currentConstructorAttribute.attributeType);
                    }
                    else
                    {
                        ServiceMx injectedService = ServiceManagerMx.GetInstance().GetObject(currentConstructorAttribute.injectedServiceName);
                        // A missing optional injected service adds no argument at all. For
                        // example, three constructor attributes with one optional service absent
                        // produce a two-argument signature.
                        if (injectedService == null && currentConstructorAttribute.isRequired)
                        {
                            throw new Exception("An error occured while preparing the arguments for remote attribute injection: Service '" + currentConstructorAttribute.injectedServiceName + "' not found.");
                        }
                        if (injectedService != null)
                        {
                            constructorAttributeValueList.Add(injectedService.GetRemoteProxy());
                            constructorAttributeTypeList.Add(
                                currentConstructorAttribute.attributeType);
                        }
                    }
                }
                catch(Exception e)
                {
                    // This wraps the failure with the attribute and class names so that the
                    // failing argument can be identified.
                    throw new Exception("An error occured while preparing the arguments for remote attribute injection of the attribute '"
                                        + currentConstructorAttribute.attributeName + "' in class '"
                                        + m_Clazz + "'.", e);
                }
            }
            // The appdomain returns the attributes it did not use for construction, and those are
            // then injected as properties.
            ServiceAttribute[] remainingAttributeList = targetAppDomain.CreateTypeInstance(m_Clazz,
                                                             constructorAttributeTypeList.ToArray(),
                                                             constructorAttributeValueList.ToArray(),
                                                             m_ServiceName);
            return remainingAttributeList;
        }

        /// <summary>
        /// This method will process a service attribute and inject the value of the attribute
        /// into the service class of this container.
        /// </summary>
        /// <param name="serviceAttribute"> The attribute to process.</param>
        private void ProcessServiceAttribute(ServiceAttribute serviceAttribute)
        {
            if (!serviceAttribute.isInjected)
            {
                InjectAttribute(serviceAttribute.attributeName,
                                serviceAttribute.attributeType,
                                serviceAttribute.attributeValue,
                                serviceAttribute.isRequired);
            }
            else
            {
                ServiceMx injectedService = ServiceManagerMx.GetInstance().GetObject(serviceAttribute.injectedServiceName);
                // A missing required service is logged and that one attribute is skipped, but
                // service creation still carries on.
                if (injectedService == null && serviceAttribute.isRequired)
                {
                    /* A service dependency tell's us that this service can't be created when
                     * the required services could not be deployed. */
                    Logger.Log(@"An exception occured while injecting the service '{0}' as attribute '{1}' in service '{2}': The service '{0}' could not be found.",
                               new Object[] { serviceAttribute.injectedServiceName, serviceAttribute.attributeName, m_ServiceName }, 
                               ELogLevel.ERROR);
                    return;
                }
                if (injectedService == null)
                {
                    Logger.Log(@"Warning while injecting the service '{0}' as attribute '{1}' in service '{2}': The service '{0}' could not be found.",
                               new Object[] { serviceAttribute.injectedServiceName, serviceAttribute.attributeName, m_ServiceName },
                               ELogLevel.WARNING);
                }
                // A missing optional service is injected as null.
                InjectAttribute(serviceAttribute.attributeName,
                                serviceAttribute.attributeType,
                                injectedService != null ? injectedService.GetRemoteProxy() : null,
                                serviceAttribute.isRequired);
            }
        }       

        /// <summary>
        /// Disposes all managed resources occupied by this service object.
        /// </summary>
        protected override void DoCleanupManagedResources()
        {
            /* Destroy the service when finalizing the object */
            DestroyService();

            // DestroyService runs first because it still needs the target appdomain and the
            // service name.
            m_Attributes.Clear();
            m_Attributes = null;

            m_ConstructorAttributes.Clear();
            m_ConstructorAttributes = null;

            m_Dependencies.Clear();
            m_Dependencies = null;
        }

        /// <summary>
        /// Disposes all unmanaged resources occupied by this service object.
        /// </summary>
        protected override void DoCleanupUnmanagedResources()
        {
        }

        /// <summary>
        /// Sets the class name of the corresponding service class.
        /// </summary>
        /// <param name="clazz"> The class to set.</param>
        public void SetClazz(String clazz)
        {
            m_Clazz = clazz;
        }

        /// <summary>
        /// Returns the class name of the corresponding service class of this service.
        /// </summary>
        /// <returns> The class name of this service.</returns>
        public String GetClazz()
        {
            return m_Clazz;
        }

        /// <summary>
        /// Sets the deployment number of this deployment.
        /// </summary>
        /// <param name="assemblyVersion"> The deployment number of this deployment.</param>
        public void SetAssemblyVersion(String assemblyVersion)
        {
            m_AssemblyVersion = assemblyVersion;
        }

        /// <summary>
        /// Returns the assembly version of this deployment.
        /// </summary>
        /// <returns> The assembly version of this deployment.</returns>
        public String GetAssemblyVersion()
        {
            return m_AssemblyVersion;
        }

        /// <summary>
        /// Sets the search scope flag.
        /// This could be set to true to search for the assembly inside the
        /// kernels temporary directory.
        /// </summary>
        /// <param name="searchKernelScope"> True to search inside the temporary directory,
        ///     false to search inside the file system.</param>
        public void SetSearchKernelScope(bool searchKernelScope)
        {
            m_SearchKernelScope = searchKernelScope;
        }

        /// <summary>
        /// Returns the search scope flag.
        /// This could be true to search for the assembly inside the
        /// kernels temporary directory.
        /// </summary>
        /// <returns> True to search inside the temporary directory,
        ///     false to search inside the file system.</returns>
        public bool GetSearchKernelScope()
        {
            return m_SearchKernelScope;
        }

        /// <summary>
        /// Return a copy of this service containers attribute list.
        /// </summary>
        /// <returns> The attribute list of this service.</returns>
        public List<ServiceAttribute> GetAttributes()
        {
            // This is a shallow copy, so callers cannot change the service's own list but do share
            // the attribute objects.
            return new List<ServiceAttribute>(m_Attributes);
        }

        /// <summary>
        /// Return a copy of this service containers constructor attribute list.
        /// </summary>
        /// <returns> The constructor attribute list of this service.</returns>
        public List<ServiceAttribute> GetConstructorAttributes()
        {
            return new List<ServiceAttribute>(m_ConstructorAttributes);
        }

        /// <summary>
        /// Returns a copy of this service containers dependency list.
        /// </summary>
        /// <returns> The dependency list of this service.</returns>
        public List<ServiceDependency> GetDependencies()
        {
            return new List<ServiceDependency>(m_Dependencies);
        }

        /// <summary>
        /// Sets the target appdomain for this service.
        /// A service instance of the kernel could reside inside an alternative service
        /// appdomain, the default service appdomain managed by the CyneBex kernel,
        /// or the shared service appdomain managed by the CyneBex kernel. Two former
        /// services could reside inside an alternative appdomain managed by the CyneBex
        /// appdomain manager.
        /// </summary>
        /// <param name="appDomain"> The target appdomain of this service.</param>
        public void SetTargetAppDomain(IAppDomain appDomain)
        {
            m_TargetAppDomain = appDomain;
        }

        /// <summary>
        /// Returns the target appdomain for this service.
        /// A service instance of the kernel could reside inside an alternative service
        /// appdomain, the default service appdomain managed by the CyneBex kernel,
        /// or the shared service appdomain managed by the CyneBex kernel. Two former
        /// services could reside inside an alternative appdomain managed by the CyneBex
        /// appdomain manager.
        /// </summary>
        /// <returns> The target appdomain of this service.</returns>
        public IAppDomain GetTargetAppDomain()
        {
            return m_TargetAppDomain;
        }

        /// <summary>
        /// Return the current state of this service.
        /// </summary>
        /// <returns> The service state of this service.</returns>
        public EServiceState GetServiceState()
        {
            return m_ServiceState;
        }

        /// <summary>
        /// Sets the unqiue service name.
        /// </summary>
        /// <param name="serviceName"> The name to set.</param>
        public void SetServiceName(String serviceName)
        {
            m_ServiceName = serviceName;
        }

        /// <summary>
        /// Returns the service name.
        /// </summary>
        /// <returns> The service name.</returns>
        public String GetServiceName()
        {
            return m_ServiceName;
        }

        /// <summary>
        /// Returns the remote proxy instance to call methods inside the CyneBex
        /// appdomain.
        /// </summary>
        /// <returns> The remote proxy instance.</returns>
        public Object GetRemoteProxy()
        {
            return m_RemoteProxy;
        }

        /// <summary>
        /// Adds an attribute corresponding to the property name, the objects type and value
        /// to inject into the service instance later.
        /// </summary>
        /// <param name="attributeName"> The name of the attribute to inject.</param>
        /// <param name="attributeType"> The type of the attribute to inject.</param>
        /// <param name="attributeValue"> The value of the attribute to inject.</param>
        /// <param name="isRequired"> A boolean flag wether this attribute is required to
        ///     be injected.</param>
        public void AddAttribute(String attributeName, String attributeType, String attributeValue, Boolean isRequired)
        {
            AddAttribute(m_Attributes, attributeName, attributeType, attributeValue, isRequired, false, null);
        }

        /// <summary>
        /// Adds an injected attribute corresponding to the reference to another service object
        /// registered inside the service manager.
        /// </summary>
        /// <param name="attributeName"> The name of the attribute to inject.</param>
        /// <param name="attributeType"> The attribute type to inject.</param>
        /// <param name="injectedServiceName"> The name of the service of the reference.</param>
        /// <param name="isRequired"> A boolean flag wether this attribute is required to
        ///     be injected.</param>
        public void AddInjectedAttribute(String attributeName, String attributeType, String injectedServiceName, Boolean isRequired)
        {
            AddAttribute(m_Attributes, attributeName, attributeType, null, isRequired, true, injectedServiceName);
        }

        /// <summary>
        /// Adds an attribute corresponding to the constructor attribute name, the objects type
        /// and the value to inject on construction of this service.
        /// </summary>
        /// <param name="attributeName"> The name of the attribute to inject.</param>
        /// <param name="attributeType"> The type of the attribute to inject.</param>
        /// <param name="attributeValue"> The value of the attribute to inject.</param>
        /// <param name="isRequired"> A boolean flag wether this attribute is required to
        ///     be injected.</param>
        public void AddConstructorAttribute(String attributeName, String attributeType, String attributeValue, Boolean isRequired)
        {
            AddAttribute(m_ConstructorAttributes, attributeName, attributeType, attributeValue, isRequired, false, null);
        }

        /// <summary>
        /// Adds an injected constructor attribute corresponding to the reference to another service
        /// object registered inside the service manager.
        /// </summary>
        /// <param name="attributeName"> The name of the attribute to inject.</param>
        /// <param name="attributeType"> The attribute type to inject.</param>
        /// <param name="injectedServiceName"> The name of the service of the reference.</param>
        /// <param name="isRequired"> A boolean flag wether this attribute is required to
        ///     be injected.</param>
        public void AddInjectedConstructorAttribute(String attributeName, String attributeType, String injectedServiceName, Boolean isRequired)
        {
            AddAttribute(m_ConstructorAttributes, attributeName, attributeType, null, isRequired, true, injectedServiceName);
        }

        /// <summary>
        /// Adds the dependency of a service object name and a flag wether this dependency
        /// is required for this service to run.
        /// </summary>
        /// <param name="serviceName"> The name of the service object this service depends on.</param>
        /// <param name="isRequired"> A boolean flag wether this dependency is required.</param>
        public void AddServiceDependency(String serviceName, Boolean isRequired)
        {
            AddDependency(serviceName, isRequired);
        }

        /// <summary>
        /// Creates a service with the given name, class and optionally attributes inside
        /// the given appdomain. The service will automatically inject the defined attributes
        /// and construct with the defined constructor attributes.
        /// </summary>
        public void CreateService()
        {
            /* Get the target appdomain for the services class */
            IAppDomain targetAppDomain = AppDomainManagerMx.GetInstance().GetTargetAppDomainByClazz(
                m_Clazz,
                m_TargetAppDomain,
                m_AssemblyVersion,
                m_SearchKernelScope);
            // The resolved appdomain replaces the configured one, and all later calls go to it.
            m_TargetAppDomain = targetAppDomain;

            ServiceAttribute[] remainingAttributes = CreateServiceInstance(m_TargetAppDomain);

            // The proxy can only be fetched after the instance exists in the appdomain.
            m_RemoteProxy = targetAppDomain.GetRemoteProxyInstance(m_ServiceName);

            // Leftover constructor attributes are injected before the ordinary property
            // attributes, so a property with the same name ends up with its value.
            foreach(ServiceAttribute remainingConstructorAttribute
                    in remainingAttributes)
            {
                ProcessServiceAttribute(remainingConstructorAttribute);
            }

            foreach(ServiceAttribute currentAttribute
                    in m_Attributes)
            {
                ProcessServiceAttribute(currentAttribute);
            }

            // The state must leave NULL before the lifecycle call, because CallLifecycleMethod
            // skips services that are in the NULL state.
            m_ServiceState = EServiceState.CREATED;
            CallLifecycleMethod(CommonStrings.SERVICE_LIFECYCLEMETHOD_CREATE, EServiceState.CREATED);
        }

        /// <summary>
        /// Starts a service inside the same service appdomain as it reside inside or inside the
        /// shared service appdomain as the service class has been deployed to.
        /// </summary>
        public void StartService()
        {
            CallLifecycleMethod(CommonStrings.SERVICE_LIFECYCLEMETHOD_START, EServiceState.STARTED);
        }

        /// <summary>
        /// Stops a service inside the same service appdomain as it reside inside or inside the
        /// shared service appdomain as the service class has been deployed to.
        /// </summary>
        public void StopService()
        {
            CallLifecycleMethod(CommonStrings.SERVICE_LIFECYCLEMETHOD_STOP, EServiceState.STOPPED);
        }

        /// <summary>
        /// Destroyes a service inside the same service appdomain as it reside inside or inside the
        /// shared service appdomain as the service class has been deployed to.
        /// </summary>
        public void DestroyService()
        {
            // A started service is stopped before its destroy method is called.
            if (m_ServiceState == EServiceState.STARTED)
            {
                StopService();
            }
            CallLifecycleMethod(CommonStrings.SERVICE_LIFECYCLEMETHOD_DESTROY, EServiceState.DESTROYED);

            m_RemoteProxy = null;

            // The instance is removed even if the destroy lifecycle call failed.
            m_TargetAppDomain.DestroyTypeInstance(m_ServiceName);
        }
    }
}
