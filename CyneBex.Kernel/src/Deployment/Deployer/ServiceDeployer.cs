/*
 * Reads an XML service description file into a `configuration` object with XmlSerializer. For each
 * entry it creates, configures and starts a service through ServiceManagerMx. The names created
 * from each file are recorded under the file's full path, so that Undeploy, and cleanup for every
 * path still recorded, can stop and destroy those services. Deploy returns false only when the
 * file cannot be read; exceptions raised while creating or starting services reach the caller.
 */
#region Using Directives

using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using CyneBex.Resources;
using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Service;
using CyneBex.Kernel.Service.OM;
using CyneBex.Kernel.Appdomain;

#endregion

namespace CyneBex.Kernel.Deployment.Deployer
{
	internal class ServiceDeployer : IDisposableMx, IDeployer
	{

		#region Members
		
		/// <summary>
		/// Key under which DeploymentManagerMx registers this deployer; GetTargetFileExtension
		/// returns the same value.
		/// </summary>
		public static string TARGET_FILE_EXTENSION = "600:-service.xml";
		
		/// <summary>
		/// Full path of a descriptor file mapped to the service names created from it, in creation
		/// order; filled by Deploy, emptied by Undeploy and cleanup.
		/// </summary>
		private Dictionary< string, List< string > > m_DeployedServices;

		#endregion



		#region Constructor
		
		public ServiceDeployer ( )
		{
			m_DeployedServices = new Dictionary< string, List< string > >( );
		}

		#endregion



		#region Helper Methods

		/// <summary>
		/// Each service is stopped before it is destroyed; a failure on one name is logged and the
		/// loop goes on, so later names in the list are still stopped and destroyed.
		/// </summary>
		private void UndeployServiceList ( List< string > serviceList )
		{
			foreach ( string serviceName in serviceList )
			{
				Logger.Log( "Undeploying service '{0}'.", new object [ ] { serviceName }, Logging.ELogLevel.INFORMATION, CommonStrings.DEFAULT_LOG_CATEGORY );

				try
				{
					ServiceManagerMx.GetInstance( ).StopService( serviceName );
					ServiceManagerMx.GetInstance( ).Destroy( serviceName );
				}
				catch ( Exception exc )
				{
					Logger.Log( "An exception occured while undeploying the service '{0}'.", new object [ ] { serviceName }, Logging.ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY, exc );
				}
			}
		}
		
		#endregion



		#region Interface Methods

		public string GetTargetFileExtension ( )
		{
			return TARGET_FILE_EXTENSION;
		}

		/// <summary>
		/// Returning true makes DeploymentManagerMx give each service file a new app domain before
		/// Deploy and destroy it after Undeploy.
		/// </summary>
		public bool IsIsolated ( )
		{
			return true;
		}

		/// <summary>
		/// A file that cannot be opened or parsed returns false, and nothing is recorded for it.
		/// Exceptions from Create, constructor attributes, dependencies or StartService are not
		/// caught here; the remaining entries are skipped and the caller sees the exception.
		/// </summary>
		public bool Deploy ( IDeploymentDescriptor deploymentDescriptor )
		{
			if ( deploymentDescriptor.GetFileInfo() == null )
			{
				// nothing to do
				return true;
			}

			bool result = true;

			#region Deserialize Service Descriptor

			configuration serviceConfiguration = null;
			try
			{
				// The reader is closed even when Deserialize throws.
				using ( StreamReader reader = new StreamReader( deploymentDescriptor.GetFileInfo().FullName ) )
				{
					XmlSerializer deserializer = new XmlSerializer( typeof( configuration ) );
					serviceConfiguration = ( configuration ) deserializer.Deserialize( reader );
				}
			}
			catch ( Exception exc )
			{
				Logger.Log( "An exception occured while reading the CyneBex service configuration file '{0}'.", new object [ ] { deploymentDescriptor.GetFileInfo( ).FullName }, Logging.ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY, exc );
				return false;
			}
			
			#endregion

			#region Create Service Instances
			
			List< string > deployedServiceInstances = new List< string >();
			// Stored before any service is created, and each service is added as soon as it is
			// registered, so when a later service fails, undeploying the file still stops and
			// destroys the earlier ones. Redeploying the same path replaces the earlier list.
			m_DeployedServices[ deploymentDescriptor.GetFileInfo().FullName ] = deployedServiceInstances;
			foreach ( service service in serviceConfiguration.service )
			{
				Logger.Log( "Deploying service '{0}'.", new object [ ] { service.name }, Logging.ELogLevel.INFORMATION, CommonStrings.DEFAULT_LOG_CATEGORY );

				// The name is recorded right after Create, before any setup, so a service whose
				// setup throws is still destroyed when the file is undeployed.
				ServiceMx serviceInstance = ServiceManagerMx.GetInstance( ).Create( service.name );
				deployedServiceInstances.Add( service.name );
				serviceInstance.SetServiceName( service.name );
				serviceInstance.SetClazz( service.@class );
				serviceInstance.SetTargetAppDomain( deploymentDescriptor.GetAppDomain() );

				// set assembly version
				if ( service.assemblyversion != null && !service.assemblyversion.Equals( String.Empty ) )
				{
					serviceInstance.SetAssemblyVersion( service.assemblyversion );
				}

				// set search kernel scope
				serviceInstance.SetSearchKernelScope( service.searchkernelscope );				

				#region Attribute
				if ( service.attribute != null )
				{
					foreach ( attribute serviceAttribute in service.attribute )
					{
						// A failing attribute is logged and skipped; the service is still
						// configured and started without it.
						try
						{
							// handle attribute with injection
							if ( serviceAttribute.inject == null )
							{
								serviceInstance.AddAttribute( serviceAttribute.name, serviceAttribute.type, serviceAttribute.value, serviceAttribute.required );
							}
							else
							{
								serviceInstance.AddInjectedAttribute( serviceAttribute.name, serviceAttribute.type, serviceAttribute.inject.servicename, serviceAttribute.required );
							}
						}
						catch ( Exception exc )
						{
							Logger.Log( "An exception occured while deploying the service '{0}'.", new object [ ] { service.name }, Logging.ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY, exc );
						}
					}
				}
				#endregion

				#region Constructor
				if ( service.constructor != null )
				{
					// Unlike service attributes, a failing constructor attribute is not caught and
					// aborts Deploy for this and all later services in the file.
					foreach ( attribute serviceAttribute in service.constructor )
					{
						// handle constructor attribute with injection
						if ( serviceAttribute.inject == null )
						{
							serviceInstance.AddConstructorAttribute( serviceAttribute.name, serviceAttribute.type, serviceAttribute.value, serviceAttribute.required );
						}
						else
						{
							serviceInstance.AddInjectedConstructorAttribute( serviceAttribute.name, serviceAttribute.type, serviceAttribute.inject.servicename, serviceAttribute.required );
						}
					}
				}
				#endregion

				#region Dependency
				if ( service.dependency != null )
				{
					foreach ( dependency serviceDependency in service.dependency )
					{
						serviceInstance.AddServiceDependency( serviceDependency.servicename, serviceDependency.required );
					}
				}
				#endregion
				
				// start service
				ServiceManagerMx.GetInstance( ).StartService( service.name );
			}

			#endregion

			// Stays true whenever the file was read; service failures surface as exceptions, not
			// as false.
			return result;
		}

		public void Undeploy ( IDeploymentDescriptor deploymentDescriptor )
		{
			if ( deploymentDescriptor.GetFileInfo() == null )
			{
				// nothing to do
				return;
			}

			// Files whose descriptor could not be read have no entry, so undeploy does nothing for
			// them.
			if ( m_DeployedServices.ContainsKey( deploymentDescriptor.GetFileInfo().FullName ) )
			{
				// The entry is removed, so cleanup does not stop these names again.
				List< string > serviceList = m_DeployedServices[ deploymentDescriptor.GetFileInfo().FullName ];
				m_DeployedServices.Remove( deploymentDescriptor.GetFileInfo().FullName );

				UndeployServiceList( serviceList );
			}
		}
		#endregion



		#region Overidden Methods

		/// <summary>
		/// Undeploys every list still recorded, then clears the map, so a later Undeploy for any
		/// path finds no entry.
		/// </summary>
		protected override void DoCleanupManagedResources ( )
		{
			foreach ( KeyValuePair< string, List< string > > deployedServiceInstanceList in m_DeployedServices )
			{
				UndeployServiceList( deployedServiceInstanceList.Value );
			}

			m_DeployedServices.Clear( );
		}

		protected override void DoCleanupUnmanagedResources ( )
		{
			
		}

		#endregion
		
	}
}
