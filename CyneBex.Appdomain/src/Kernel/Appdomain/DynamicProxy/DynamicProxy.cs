/*
 * Invocation handlers that sit behind generated dynamic proxy types and forward each call to a
 * wrapped target by reflection. LocalProxy passes arguments through PrepareObjectsForRemoteAccess
 * and the result through PrepareObjectForLocalAccess. RemoteProxy applies the reverse conversions
 * and brackets the call with pre- and post-invocation interceptor checks. InstanceObjects keeps a
 * target together with its proxy so the registry can hand out either one.
 */
using System;
using System.Reflection;

using CyneBex.Kernel.Aop;
using CyneBex.Kernel.Reflection;

namespace CyneBex.Kernel.Appdomain.DynamicProxy
{

	internal class LocalProxy : IDynamicProxyInvocationHandler
	{
		private Object m_TargetInstance = null;

		public LocalProxy(Object targetInstance)
		{
			m_TargetInstance = targetInstance;
		}

		Object IDynamicProxyInvocationHandler.Invoke(Object proxy, MethodInfo method, Object[] parameters)
		{
			Object[] parameterCopies = ReflectionUtils.PrepareObjectsForRemoteAccess(method.GetParameters(), parameters);
			// The call runs on the wrapped instance, not on the proxy argument, so the proxy never
			// receives its own call again.
			Object returnValue  = method.Invoke(m_TargetInstance, parameterCopies);
			return ReflectionUtils.PrepareObjectForLocalAccess(method.ReturnParameter, returnValue);
		}
	}
	
	
	/// <summary>
	/// Aggregator for remote proxy object and target object
	/// </summary>
	public class InstanceObjects
	{
		private Object m_RemoteProxyObject = null;
		private Object m_TargetObject = null;
		
		public InstanceObjects(Object targetObject, Object remoteProxyObject)
		{
			m_RemoteProxyObject = remoteProxyObject;
			m_TargetObject = targetObject;
		}
		
		public Object GetRemoteProxyObject()
		{
			return m_RemoteProxyObject;
		}
		
		public Object GetTargetObject()
		{
			return m_TargetObject;
		}
	}
	
	/// <summary>
	/// Registry for remote proxies
	/// </summary>
	public class RemoteProxyInstanceRegistryMx : 
		IRegistryMx<InstanceObjects, RemoteProxyInstanceRegistryMx>
	{
	}
	
	/// <summary>
	/// Interceptor implementation
	/// </summary>
	public class RemoteProxy : IDynamicProxyInvocationHandler
	{
		private object m_TargetInstance = null;
		private IInterceptorHook m_InterceptorHook = null;
		private bool m_IsInterceptor = false;

		public RemoteProxy(object targetInstance, IInterceptorHook interceptorHook)
		{
			m_TargetInstance = targetInstance;
			m_InterceptorHook = interceptorHook;
			// GetInterfaces also returns interfaces inherited from base types, so an IInterceptor
			// anywhere in the hierarchy marks the target.
			Type[] interfaces = m_TargetInstance.GetType().GetInterfaces();
			foreach(Type type in interfaces) 
				if(type == typeof(IInterceptor)) 
				{
					m_IsInterceptor = true;
					return;
				}
		}
		
		private bool CallInterceptor(InvocationType invocationType, MethodInfo method)
		{
			// Interceptor targets, and proxies built without a hook, skip the hook and always
			// proceed.
			if(m_IsInterceptor || m_InterceptorHook == null) return true;
			Invocation invocation = new Invocation();
			invocation.className = m_TargetInstance.GetType().FullName;
			invocation.methodName = method.Name;
			invocation.invocationTarget = InvocationTarget.METHOD;
			// The target kind is METHOD unless the reflected member is a constructor.
			if(method.IsConstructor) invocation.invocationTarget = InvocationTarget.CONSTRUCTOR;
			invocation.invocationType = invocationType;
			return m_InterceptorHook.CallInterceptor(invocation);
		}
		
		object IDynamicProxyInvocationHandler.Invoke(object proxy, MethodInfo method, object[] parameters)
		{
			object[] parameterCopies = ReflectionUtils.PrepareObjectsForLocalAccess(method.GetParameters(), parameters);
			if(! CallInterceptor(InvocationType.PRE_INVOCATION, method))
			{
				// A vetoed call returns null for reference types and void, and a default instance
				// for value types, such as 0 for int or false for bool.
				if(! method.ReturnType.IsValueType || method.ReturnType == typeof(void)) return null;
				else return Activator.CreateInstance(method.ReturnType);
			}
			object returnValue  = method.Invoke(m_TargetInstance, parameterCopies);
			// The post-invocation answer is ignored; the result is returned either way.
			CallInterceptor(InvocationType.POST_INVOCATION, method);
			return ReflectionUtils.PrepareObjectForRemoteAccess(method.ReturnParameter, returnValue);
		}
	}
}
