/*
 * A singleton that queues files reported by the deployment scanner and deploys or undeploys them
 * on a background thread. The handler for each file is the deployer that DeployerRegistryMx
 * returns for its name. Deploy requests are grouped by deployment order, lowest first and first
 * in, first out within an order. Undeploy requests are handled last in, first out. Each pass of
 * the thread handles every pending undeploy, then every pending deploy, then sleeps.
 * m_DeploymentTree holds a root node for each file deployed without a parent. These nodes drive
 * undeployment, children first, and give the paths of temporary directories.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using CyneBex.Resources;
using CyneBex.Kernel.Logging;
using CyneBex.Kernel.Service;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Configuration;

#endregion

namespace CyneBex.Kernel.Deployment
{

	[ Serializable ]
	internal class DeploymentManagerMx : ISingletonMx< DeploymentManagerMx >, IDeploymentManager, IStartableMx
	{

		#region Members

		/// <summary>
		/// Set by Start, cleared by Stop, and read by the thread's loop at the start of each pass.
		/// </summary>
		private bool m_IsRunning;
		private Thread m_DeploymentThread;

		/// <summary>
		/// Keyed by the deployment order the registry gives a file; the first key enumerated is the
		/// lowest. For example, with files queued under orders 2 and 1, every file under 1 is
		/// deployed before any under 2.
		/// </summary>
		private SortedDictionary< int, Queue< DeploymentDescriptor > > m_FilesToDeploy;
		/// <summary>
		/// A stack, so the most recent undeploy request is handled first.
		/// </summary>
		private Stack< FileInfo > m_FilesToUndeploy;
		
		private string m_TempDeployDirectory;

		/// <summary>
		/// Root nodes are made by DeployFile for files queued without a parent node; undeployment
		/// looks them up by FileInfo.
		/// </summary>
		private ITreeMx< FileInfo > m_DeploymentTree;

		private Deployer.AssemblyDeployer m_AssemblyDeployer;
		private Deployer.InterceptorDeployer m_InterceptorDeployer;

		#endregion



		#region Constructor

		public DeploymentManagerMx ()
		{
			m_TempDeployDirectory = CommonStrings.CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY_DEFAULT;

			m_FilesToDeploy = new SortedDictionary< int, Queue< DeploymentDescriptor > >( );
			m_FilesToUndeploy = new Stack< FileInfo >( );
			
			m_DeploymentTree = new ITreeMx< FileInfo >( );

			// Replaced by Start; created here so that Start can read IsAlive before the first run.
			m_DeploymentThread = new Thread( new ThreadStart( this.DeploymentThread ) );

			// The directory is prepared before scanner callbacks are registered, so no file is
			// queued before it exists.
			PrepareTempDirectory( );

			DeploymentScannerManagerMx.GetInstance( );
			DeployerRegistryMx.GetInstance( );

			// register necessary callback method
			DeploymentScannerManagerMx.GetInstance( ).OnFileDeploy += new FileDeploymentEventHandler( this.DeployFile );
			DeploymentScannerManagerMx.GetInstance( ).OnFileUndeploy += new FileDeploymentEventHandler( this.UndeployFile );

			RegisterBasicDeployers( );
		}

		/// <summary>
		/// Deletes and recreates the configured directory. If any step throws, it retries with the
		/// configured name plus an underscore and a counter. For example, if "tmp" fails it tries
		/// "tmp_1", then "tmp_2", each time counting from the configured name. It keeps retrying
		/// until one attempt succeeds.
		/// </summary>
		private void PrepareTempDirectory ( )
		{
			// retrieve temporary deployment directory from configuration
			m_TempDeployDirectory = ConfigurationMx.GetKernelConfiguration( ).temporaryDirectory;

			string tempDeployDirectory = m_TempDeployDirectory;
			int tempDeployDirectoryCounter = 0;

			bool preparationSuccess = false;
			while ( !preparationSuccess )
			{
				try
				{
					if ( Directory.Exists( tempDeployDirectory ) )
					{
						// delete existing temporary deployment directory
						Logger.Log( "Cleanup temporary deployment directory '{0}'.", new object [ ] { tempDeployDirectory }, Logging.ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY );
						Directory.Delete( tempDeployDirectory, true );
					}
					// create new temporary deployment directory
					Directory.CreateDirectory( tempDeployDirectory );

					preparationSuccess = true;
				}
				catch ( Exception exc )
				{
					tempDeployDirectoryCounter++;
					string oldTempDeployDirectory = tempDeployDirectory;
					tempDeployDirectory = m_TempDeployDirectory + "_" + tempDeployDirectoryCounter;

					Logger.Log( "An exception occured while preparing the temporary directory '{0}' (retrying using directory '{1}').", new object [ ] { oldTempDeployDirectory, tempDeployDirectory }, Logging.ELogLevel.WARNING, CommonStrings.DEFAULT_LOG_CATEGORY, exc );
				}
			}

			// save new temporary deployment directory
			m_TempDeployDirectory = tempDeployDirectory;
		}
	

		/// <summary>
		/// The service deployer is only registered. The assembly and interceptor deployers are
		/// given this manager and a logger, then created and started; cleanup stops and destroys
		/// them.
		/// </summary>
		private void RegisterBasicDeployers ( )
		{
			// register basic deployers
			RegisterDeployer( Deployer.ServiceDeployer.TARGET_FILE_EXTENSION, new Deployer.ServiceDeployer( ) );

			m_AssemblyDeployer = new Deployer.AssemblyDeployer( );
			m_AssemblyDeployer.SetDeploymentManager( this );
			m_AssemblyDeployer.SetLogger( new LoggingServiceWrapper( ) );
			m_AssemblyDeployer.Create( );
			m_AssemblyDeployer.Start( );

			m_InterceptorDeployer = new Deployer.InterceptorDeployer( );
			m_InterceptorDeployer.SetDeploymentManager( this );
			m_InterceptorDeployer.SetLogger( new LoggingServiceWrapper( ) );
			m_InterceptorDeployer.Create( );
			m_InterceptorDeployer.Start( );
		}
		
		#endregion



		#region Interface Methods

		/// <summary>
		/// A null result means no deployer handles the name; the deploy and undeploy paths then
		/// skip the file.
		/// </summary>
		public IDeployer GetRegisteredDeployer ( string filename )
		{
			IDeployer deployer = DeployerRegistryMx.GetInstance( ).GetRegisteredDeployer( filename );
			if ( deployer != null )
			{
				Logger.Log( "Deployer '{0}' found for '{1}'.", new object [ ] { deployer.GetType( ).FullName, filename }, Logging.ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY );
				return deployer;
			}

			Logger.Log( "No deployer found for '{0}'", new object [ ] { filename }, Logging.ELogLevel.DEBUG );

			return null;
		}


		/// <summary>
		/// Pops until the stack is empty, locking only around each Pop. A file without a root node
		/// gets a warning only when some deployer handles its name; other files are skipped
		/// silently.
		/// </summary>
		private void DoUndeployment ( )
		{
			// do undeployment of directory contents structure
			while ( m_FilesToUndeploy.Count > 0 )
			{
				FileInfo undeploymentTargetFileInfo = null;
				lock ( m_FilesToUndeploy ) { undeploymentTargetFileInfo = m_FilesToUndeploy.Pop( ); }

				ITreeMx< FileInfo > targetFileInfo = m_DeploymentTree.GetChildren( undeploymentTargetFileInfo );
				if ( targetFileInfo == null )
				{
					if ( GetRegisteredDeployer( undeploymentTargetFileInfo.FullName ) != null )
					{
						// no root entry for file deployment located, an error occured during the deployment of that file!
						Logger.Log( "Error while undeployment: No root entry found in the deployment tree for the target file '{0}'.", new object [ ] { undeploymentTargetFileInfo.FullName }, Logging.ELogLevel.WARNING );
					}
					continue;
				}

				// undeploy all sub deployments
				DoSubUndeployment( targetFileInfo );

				// destroy file undeployment information
				m_DeploymentTree.Destroy( targetFileInfo );
			}
		}

		/// <summary>
		/// Post-order recursion: nested deployments are undeployed before the file that contains
		/// them. A node without data ends the call after its children are handled. A failing
		/// Undeploy is logged, and the file's app domain and temporary directory are still removed.
		/// </summary>
		private void DoSubUndeployment ( ITreeMx< FileInfo > targetFileInfo )
		{
			// touch all children first
			foreach ( ITreeMx< FileInfo > targetFileInfoChildren in targetFileInfo.GetAllChildren( ) )
			{
				DoSubUndeployment( targetFileInfoChildren );
			}

			FileInfo fileInfo = targetFileInfo.GetData( );
			if ( fileInfo == null ) { return; }

			// undeploy current file
			IDeployer deployer = GetRegisteredDeployer( fileInfo.FullName );
			if ( deployer != null )
			{
				Logger.Log( "Undeploying '{0}' by {1}", new object [ ] { fileInfo.Name, deployer.GetType().Name }, Logging.ELogLevel.INFORMATION, CommonStrings.DEFAULT_LOG_CATEGORY );
                try
                {
				    deployer.Undeploy( new DeploymentDescriptor( this, fileInfo, null ) );
                }
                catch ( Exception exc )
                {
                    Logger.Log( "An exception occured while undeploying the file '{0}'.",
                                  new object [ ] { fileInfo.FullName },
                                  Logging.ELogLevel.WARNING,
                                  CommonStrings.DEFAULT_LOG_CATEGORY,
                                  exc );
                }
				// destroy isolated deployer appdomain
				AppDomainManagerMx appdomainManager = AppDomainManagerMx.GetInstance( );

				IAppDomain currentAppdomain = appdomainManager.GetObject( fileInfo.FullName );
				// && binds tighter than ||. Isolated deployers always have their domain destroyed.
				// For other deployers, the domain is destroyed only when it exists and its parent
				// is the main deployment domain.
				if ( deployer.IsIsolated( ) || currentAppdomain != null && currentAppdomain.GetParentAppDomain( ).Equals( appdomainManager.GetMainDeploymentAppDomain( ) ) )
				{
					AppDomainManagerMx.GetInstance( ).Destroy( fileInfo.FullName );
				}
				
				// Runs only for files with a deployer; nodes whose files have no deployer keep
				// their temporary directories.
				DestroyTempDeployDirectory( targetFileInfo );
			}
		}


		/// <summary>
		/// Under the lock, takes the head of the lowest-order queue. The key is dropped once its
		/// queue is empty, so the next pick moves to the next order. Loops until no queues remain.
		/// </summary>
		private void DoDeployment ( )
		{
			// do deployment of all children in the directory structure
			while ( m_FilesToDeploy.Count > 0 )
			{
				DeploymentDescriptor deploymentDescriptor = null;

				lock ( m_FilesToDeploy )
				{
					SortedDictionary< int, Queue< DeploymentDescriptor > >.Enumerator enumerator = m_FilesToDeploy.GetEnumerator();
					if ( enumerator.MoveNext() )
					{
						KeyValuePair< int, Queue< DeploymentDescriptor > > deploymentDescriptors = enumerator.Current;
						deploymentDescriptor = deploymentDescriptors.Value.Dequeue( );
						if ( deploymentDescriptors.Value.Count == 0 )
						{
							m_FilesToDeploy.Remove( deploymentDescriptors.Key );
						}
					}
				}

				FileInfo deploymentTargetFileInfo = deploymentDescriptor.GetFileInfo( );

				// do deployment of file
				IDeployer deployer = GetRegisteredDeployer( deploymentTargetFileInfo.FullName );
				if ( deployer != null )
				{
					Logger.Log( "Deploying '{0}' by {1}", new object [ ] { deploymentTargetFileInfo.Name, deployer.GetType().Name }, Logging.ELogLevel.INFORMATION, CommonStrings.DEFAULT_LOG_CATEGORY );

					// create isolated appdomain
					AppDomainManagerMx appdomainManager = AppDomainManagerMx.GetInstance( );
					// Isolated deployers get a new domain named after the file's full path. Its
					// parent is the domain passed with the request, or the main deployment domain
					// when none was passed. Other deployers reuse the given domain and get a new
					// one only when none was passed.
					if ( deployer.IsIsolated( ) )
					{
						IAppDomain appdomain = deploymentDescriptor.GetAppDomain();
						AppDomainMx newAppdomain = appdomainManager.Create( deploymentTargetFileInfo.FullName );
						if ( appdomain != null )
						{
							newAppdomain.SetParentAppDomain( appdomain );
						}
						else
						{
							newAppdomain.SetParentAppDomain( appdomainManager.GetMainDeploymentAppDomain( ) );
						}

						deploymentDescriptor.SetAppDomain( newAppdomain );
					}
					else
					{
						// no isolated deployment, create common main deploymnent appdomain
						if ( deploymentDescriptor.GetAppDomain( ) == null )
						{
							AppDomainMx newAppdomain = appdomainManager.Create( deploymentTargetFileInfo.FullName );
							newAppdomain.SetParentAppDomain( appdomainManager.GetMainDeploymentAppDomain( ) );
							deploymentDescriptor.SetAppDomain( newAppdomain );
						}
					}
					
					// A false result and an exception lead to the same undeploy path.
					bool deploySucceeded = false;
					try
					{
						deploySucceeded = deployer.Deploy( deploymentDescriptor );
					}
					catch ( Exception exc )
					{
						deploySucceeded = false;
						Logger.Log( "An exception occured while deploying the file '{0}'.",
									  new object [ ] { deploymentDescriptor.GetFileInfo().FullName },
									  Logging.ELogLevel.WARNING,
									  CommonStrings.DEFAULT_LOG_CATEGORY,
									  exc );
					}

					if ( !deploySucceeded )
					{
						FileInfo undeployFile = deploymentDescriptor.GetFileInfo( );
						if ( undeployFile != null )
						{
							// Passing true runs DoUndeployment right away on this thread. Partial
							// results are removed before the next file is deployed, for example
							// services already started from a service file whose later entry
							// failed.
							UndeployFile( undeployFile, true );
						}
					}
				}
			}
		}

		/// <summary>
		/// Base app domains and basic services are created on this thread before any file is
		/// handled, and destroyed after the loop ends. Pending undeploys run before deploys in each
		/// pass.
		/// </summary>
		private void DeploymentThread ( )
		{
			// create basic appdomains
            Logger.Log( "Start main deployment process",
                          Logging.ELogLevel.INFORMATION,
                          CommonStrings.DEFAULT_LOG_CATEGORY );
			AppDomainManagerMx.GetInstance( ).CreateBaseAppDomains( );

			// create basic services
			ServiceManagerMx.GetInstance( ).CreateBasicServiceInstances( );

			while ( m_IsRunning && m_FilesToDeploy != null && m_FilesToUndeploy != null )
			{
				DoUndeployment( );
				DoDeployment( );

				// Poll interval between passes; requests that arrive during a pass wait for the
				// next one.
				Thread.Sleep( 100 );
			}

			// destroy basic services
			ServiceManagerMx.GetInstance( ).DestroyBasicServiceInstances( );

			// destroy basic appdomains
			AppDomainManagerMx.GetInstance( ).DestroyBaseAppDomains( );

            Logger.Log( "Stopped main deployment process",
                          Logging.ELogLevel.INFORMATION,
                          CommonStrings.DEFAULT_LOG_CATEGORY );
		}

		
		public string GetTempDeployDirectory ( )
		{
			return m_TempDeployDirectory;
		}

		/// <summary>
		/// The path comes from the node's GetPath applied to the base directory. If creating the
		/// directory throws, the base directory is returned, so callers may share it. Existence is
		/// checked on the full path, while the path is returned as built.
		/// </summary>
		public string CreateTempDeployDirectory ( ITreeMx< FileInfo > parentFileInfo )
		{
			string temporaryDeployDirectory = this.GetTempDeployDirectory( );
			if ( parentFileInfo != null )
			{
				temporaryDeployDirectory = parentFileInfo.GetPath( temporaryDeployDirectory );
			}

			if ( !Directory.Exists( Path.GetFullPath( temporaryDeployDirectory ) ) )
			{
				try
				{
					Directory.CreateDirectory( Path.GetFullPath( temporaryDeployDirectory ) );
				}
				catch
				{
					return this.GetTempDeployDirectory( );
				}
			}

			return temporaryDeployDirectory;
		}

		/// <summary>
		/// Builds the same path as CreateTempDeployDirectory and deletes it recursively; a missing
		/// directory is left alone.
		/// </summary>
		public void DestroyTempDeployDirectory ( ITreeMx< FileInfo > parentFileInfo )
		{
			string temporaryDeployDirectory = this.GetTempDeployDirectory( );
			if ( parentFileInfo != null )
			{
				temporaryDeployDirectory = parentFileInfo.GetPath( temporaryDeployDirectory );
			}
                       
			if ( Directory.Exists( Path.GetFullPath( temporaryDeployDirectory ) ) )
			{
				Directory.Delete( Path.GetFullPath( temporaryDeployDirectory ), true );
			}
		}
		
		public void RegisterDeployer ( string targetFileExtension, IDeployer deployer )
		{
			DeployerRegistryMx.GetInstance( ).Register( targetFileExtension, deployer );
		}

		public void UnregisterDeployer ( string targetFileExtension )
		{
			DeployerRegistryMx.GetInstance( ).Unregister( targetFileExtension );
		}


		#region Interface IDeploymentManager Members

		public void DeployFile ( FileInfo fileInfo, bool doInstantly )
		{
			this.DeployFile( fileInfo, null, null, doInstantly );
		}

		public void DeployFile ( FileInfo fileInfo, ITreeMx< FileInfo > parentFileInfo, bool doInstantly )
		{
			this.DeployFile( fileInfo, parentFileInfo, null, doInstantly );
		}

		/// <summary>
		/// A file queued without a parent gets a new root node named after the file, and that node
		/// is passed on as its parent. The deployment order comes from the registry, and a new
		/// queue is made for an order not yet present. doInstantly is not read here; every deploy
		/// waits for the thread.
		/// </summary>
		public void DeployFile ( FileInfo fileInfo, ITreeMx< FileInfo > parentFileInfo, IAppDomain appDomain, bool doInstantly )
		{
			Logger.Log( "Deployment of file '{0}' invoked.", new object [ ] { fileInfo.FullName }, Logging.ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY );

			if ( parentFileInfo == null )
			{
				parentFileInfo = m_DeploymentTree.CreateChildren( fileInfo.Name, fileInfo );
			}

			lock ( m_FilesToDeploy )
			{
				int deploymentOrder = DeployerRegistryMx.GetInstance( ).GetRegisteredDeploymentOrder( fileInfo );

				Queue< DeploymentDescriptor > currentDeploymentOrderQueue = null;
				if ( m_FilesToDeploy.ContainsKey( deploymentOrder ) )
				{
					currentDeploymentOrderQueue = m_FilesToDeploy[ deploymentOrder ];
				}
				else
				{
					currentDeploymentOrderQueue = new Queue< DeploymentDescriptor >( );
				}

				currentDeploymentOrderQueue.Enqueue( new DeploymentDescriptor( this, fileInfo, parentFileInfo, appDomain ) );

				m_FilesToDeploy[ deploymentOrder ] = currentDeploymentOrderQueue;
			}
		}

		/// <summary>
		/// With doInstantly, the whole stack is drained on the caller's thread, not only this file.
		/// </summary>
		public void UndeployFile ( FileInfo fileInfo, bool doInstantly )
		{
			Logger.Log( "Undeployment of file '{0}' invoked.", new object [ ] { fileInfo.FullName }, Logging.ELogLevel.DEBUG, CommonStrings.DEFAULT_LOG_CATEGORY );

			lock ( m_FilesToUndeploy )
			{
				m_FilesToUndeploy.Push( fileInfo );
			}

			if ( doInstantly )
			{
				this.DoUndeployment( );
			}
		}

		#endregion

		#region Overidden Methods

		/// <summary>
		/// Stop first so the thread no longer races on the queues. Dispose the scanner so no new
		/// files arrive. Then undeploy what is pending before the basic deployers, the registry
		/// and tree go away.
		/// </summary>
		protected override void DoCleanupManagedResources ( )
		{
			Stop( );

			DeploymentScannerManagerMx.GetInstance( ).Dispose( );

			// Runs on the calling thread after Stop has joined the deployment thread, so pending
			// undeploys are handled even though the loop has ended.
			DoUndeployment( );

			// stop and destroy basic deployers
			m_InterceptorDeployer.Stop( );
			m_InterceptorDeployer.Destroy( );
			m_AssemblyDeployer.Stop( );
			m_AssemblyDeployer.Destroy( );

			DeployerRegistryMx.GetInstance( ).Dispose( );

			m_DeploymentTree.Dispose( );
			m_DeploymentTree = null;
		}

		protected override void DoCleanupUnmanagedResources ( )
		{

		}

		#endregion

		#region Interface IStartableMx Members

		public void Start ( )
		{
			// Set only here, before the thread starts, so a Stop right after Start ends the thread.
			// Start does nothing while the thread is still alive, e.g. when the basic deployment
			// manager service is started by that thread after a Stop. A Thread object cannot be
			// restarted, so each Start runs a new one.
			if ( m_IsRunning || m_DeploymentThread.IsAlive ) 
				return;
			
			m_IsRunning = true;

			// The scanner starts before the thread, so files it reports wait in the queues until
			// the first pass.
			DeploymentScannerManagerMx.GetInstance( ).Start( );

			m_DeploymentThread = new Thread( new ThreadStart( this.DeploymentThread ) );
			m_DeploymentThread.Start( );
		}

		/// <summary>
		/// Join waits for the current pass to end, including the teardown of basic services and
		/// base app domains.
		/// </summary>
		public void Stop ( )
		{
			if ( !m_IsRunning ) 
				return;

			m_IsRunning = false;

            Logger.Log( "Invoked main deployment process stop",
                          Logging.ELogLevel.INFORMATION,
                          CommonStrings.DEFAULT_LOG_CATEGORY );

			// The scanner is stopped before the join, so no new files are queued while the last
			// pass finishes.
			DeploymentScannerManagerMx.GetInstance( ).Stop( );

			m_DeploymentThread.Join();
		}

		#endregion

		#region Service Lifecycle Methods

		public void Create ( )
		{
			// nothing to do
			
		}

		public void Destroy ( )
		{
			// nothing to do
		}
		#endregion

		#endregion

	}
}
