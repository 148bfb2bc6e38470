using System;
using System.IO;
using System.Reflection;

using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Appdomain.DynamicProxy;
using CyneBex.Kernel.Reflection;
using CyneBex.Kernel.Service;


namespace CyneBex.Kernel.Appdomain
{
	/// <summary>
	/// Proxy Interface for a Service container within a AppDomain
	/// </summary>
	public class AppDomainProxy : MarshalByRefObject
	{

		/// <summary>
		/// Static, so one hook set through any instance applies to every RemoteProxy created
		/// afterwards in this domain; proxies created earlier keep the hook they were given.
		/// </summary>
		private static IInterceptorHook m_InterceptorHook = null;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public AppDomainProxy()
		{
		}

		/// <summary>
		/// Returns null when the two arrays differ in length; callers treat that as "do nothing".
		/// Each typeNames entry names the declared type of the value at the same index.
		/// </summary>
		private Parameter[] GetParameterArray(string[] typeNames, object[] values)
		{
			if (typeNames.Length != values.Length) return null;
			Parameter[] parameters = new Parameter[typeNames.Length];
			for (int i = 0; i < typeNames.Length; i++)
			{
				Parameter parameter = new Parameter();
				parameter.implementedTypeNames = new string[] { typeNames[i] };
		
				object value = values[i];
				// A value deriving directly from MarshalByRefObject, or one from another domain
				// (a transparent proxy, whose type may not show), is wrapped in a local proxy of
				// the named type, so calls on it go through LocalProxy instead of straight to the
				// object. Deeper subclasses are passed through unwrapped.
				if(value != null && (value.GetType().BaseType == typeof(MarshalByRefObject) || value.GetType() == typeof(MarshalByRefObject) || System.Runtime.Remoting.RemotingServices.IsTransparentProxy(value)))
				{
					//Create local proxy
					Type localDynamicProxyType = DynamicProxyFactoryMx.GetInstance().CreateDynamicProxy(ReflectionUtils.GetTypeForName(typeNames[i]));
					LocalProxy localProxy = new LocalProxy(value);
					value = Activator.CreateInstance(localDynamicProxyType, new object[] { localProxy });
				}
				parameter.value = value;
				parameters[i] = parameter;
			}
			return parameters;
		}
		
		/// <summary>
		/// Load assembly
		/// </summary>
		/// <param name="fileInfo"></param>
		public void Load(FileInfo fileInfo)
		{
			// Loads by simple name only, so the directory of fileInfo is ignored and the assembly
			// must be resolvable by the domain's probing rules.
			Assembly.Load(Path.GetFileNameWithoutExtension(fileInfo.FullName));
		}	
		
		/// <summary>
		/// Sets interceptor hook
		/// </summary>
		/// <param name="interceptorHook"></param>
		public void SetInterceptorHook(IInterceptorHook interceptorHook)
		{
			m_InterceptorHook = interceptorHook;
		}

		public static IInterceptorHook GetInterceptorHook()
		{
			return m_InterceptorHook;
		}

		/// <summary>
		/// Returns loaded assemblies
		/// </summary>
		/// <returns></returns>
		public string[] GetLoadedAssemblies()
		{
			Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			string[] assemblies = new string[loadedAssemblies.Length];
			for (int i = 0; i < loadedAssemblies.Length; i++) assemblies[i] = loadedAssemblies[i].FullName;
			return assemblies;
		}
		
		/// <summary>
		/// Returns true iff the clazz is loaded
		/// </summary>
		/// <param name="clazz"></param>
		/// <returns></returns>
		public bool HasType(string clazz, string assemblyVersion)
		{
			return GetType(clazz, assemblyVersion) != null;
		}
		
		/// <summary>
		/// Gets the Type for clazz from all loaded assemblies	
		/// </summary>
		/// <param name="clazz"></param>
		/// <returns></returns>
		public Type GetType(string clazz)
		{
			return GetType(clazz, null);
		}
		
		/// <summary>
		/// Gets the Type for clazz from all loaded assemblies of given building version
		/// </summary>
		/// <param name="clazz"></param>
		/// <returns></returns>
		public Type GetType(string clazz, string assemblyVersion)
		{
			// A null assemblyVersion is passed through unchanged; the one-argument overload relies
			// on this.
			Type[] types = ReflectionUtils.GetLoadedTypes(assemblyVersion);
			foreach (Type type in types)
				if (type.FullName.Equals(clazz)) return type;
			return null;
		}	
		
		/// <summary>
		/// Creates an instance of class
		/// </summary>
		/// <param name="clazz"></param>
		/// <returns></returns>
		public ServiceAttribute[] CreateTypeInstance(string clazz, string[] typeNames, object[] values, string instanceName)
		{
			// Instance names are unique: a name already registered makes this return null without
			// creating anything.
			if(RemoteProxyInstanceRegistryMx.GetInstance().GetObject(instanceName) != null) return null;
			Type classType = GetType(clazz);
			if(classType == null) return null;

			ServiceAttribute[] serviceAttributes = ReflectionUtils.ExtractAttributeAnnotations(classType);
		
			// Proxy types are cached per class name, so every instance of the same class shares
			// one generated type.
			Type remoteDynamicProxyType = DynamicTypeRegistryMx.GetInstance().GetObject(clazz);
			if(remoteDynamicProxyType == null)
			{
				remoteDynamicProxyType = DynamicProxyFactoryMx.GetInstance().CreateDynamicProxy(classType);
				DynamicTypeRegistryMx.GetInstance().Register(clazz, remoteDynamicProxyType);
			}

			object targetObject = null;
			// A public static GetInstance, inherited ones included, takes precedence over the
			// constructor, and the given constructor arguments are then ignored.
			MethodInfo methodGetInstance = classType.GetMethod( "GetInstance", BindingFlags.Static  | BindingFlags.Public | BindingFlags.FlattenHierarchy );
			if(methodGetInstance != null)
			{
				targetObject = methodGetInstance.Invoke(null, new object[] { });
			}
			else
			{
				targetObject = ReflectionUtils.InvokeConstructor(classType, GetParameterArray(typeNames, values));
			}
			
			// The hook is captured at creation, so a later SetInterceptorHook does not reach this
			// instance.
			RemoteProxy remoteProxy = new RemoteProxy(targetObject, m_InterceptorHook);
			// Both the raw target and its proxy are registered; InjectAttribute falls back to the
			// target's fields.
			RemoteProxyInstanceRegistryMx.GetInstance().Register(instanceName, new InstanceObjects(targetObject, Activator.CreateInstance(remoteDynamicProxyType, new object[] { remoteProxy })));
			return serviceAttributes;			
		}

		/// <summary>
		/// Gets the remote object
		/// </summary>
		/// <param name="instanceName"></param>
		/// <returns></returns>
		public object GetRemoteProxyInstance(string instanceName)
		{
			InstanceObjects instanceObjects = RemoteProxyInstanceRegistryMx.GetInstance().GetObject(instanceName);
			if(instanceObjects != null) return instanceObjects.GetRemoteProxyObject();
			return null;
		}
		
		/// <summary>
		/// Destroys an instance given by instance name
		/// </summary>
		/// <param name="instanceName"></param>
		public void DestroyTypeInstance(string instanceName)
		{
			RemoteProxyInstanceRegistryMx.GetInstance().Unregister(instanceName);
		}
		
		/// <summary>
		/// Call method methodName on the instance given by instance name
		/// </summary>
		/// <param name="instanceName"></param>
		/// <param name="methodName"></param>
		public void CallMethod(string instanceName, string methodName, string[] typeNames, object[] values)
		{
			Parameter[] parameters = GetParameterArray(typeNames, values);
			// Mismatched typeNames and values lengths silently skip the call.
			if(parameters == null) return;
			
			object proxy = GetRemoteProxyInstance(instanceName);
			if(proxy != null) 
			{
				MethodInfo method = ReflectionUtils.GetMethod(proxy.GetType(), methodName, parameters);
				// Only a method found on the proxy type with matching parameters is called;
				// otherwise nothing happens and no error is raised.
				if(method != null) ReflectionUtils.Invoke(proxy, method, parameters);
			}
		}		
		
		/// <summary>
		/// Injects value to instance using attribute.
		/// If no attribute with the given name could be found, a public field with the given name is taken
		/// </summary>
		/// <param name="instanceName"></param>
		/// <param name="attributeName"></param>
		/// <param name="typeName"></param>
		/// <param name="value"></param>
		public void InjectAttribute(string instanceName, string attributeName, string typeName, object value)
		{
			Parameter[] parameters = GetParameterArray(new string[] { typeName }, new object[] { value });
			if(parameters == null) return;
			
			InstanceObjects instanceObjects = RemoteProxyInstanceRegistryMx.GetInstance().GetObject(instanceName);
			if(instanceObjects == null) return;
			
			// A setter on the proxy is tried first so the injection passes through the
			// interceptor; a public field on the target is used only when no setter matches.
			if(instanceObjects.GetRemoteProxyObject() != null) 
			{
				object proxy = instanceObjects.GetRemoteProxyObject();
				MethodInfo method = ReflectionUtils.GetAttributeSetter(proxy.GetType(), attributeName, parameters);
				if(method != null) 
				{
					ReflectionUtils.Invoke(proxy, method, parameters);
					return;
				}
			}
			if(instanceObjects.GetTargetObject() != null) 
			{
				object target = instanceObjects.GetTargetObject();
				FieldInfo field = ReflectionUtils.GetAttribute(target.GetType(), attributeName, parameters);
				if(field != null) ReflectionUtils.SetAttribute(target, field, parameters);
			}
		}
		
	}
}
