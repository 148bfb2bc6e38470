using System;
using System.Reflection;

namespace CyneBex.Kernel.Appdomain.DynamicProxy
{
	/// <summary>
	/// IDynamicProxyInvocationHandler
	///
	/// Enables the use of proxies inside the kernel.
	/// All invocations are passed to all kernel method invocations.
	/// 
	/// @see DynamicProxyFactoryMx
	/// @see RemoteProxy
	/// @see LocalProxy
	/// </summary>
	public interface IDynamicProxyInvocationHandler
	{
		/// <summary>
		/// Receives every call made on a generated proxy; whatever it returns is what the caller of
		/// the proxy gets.
		/// </summary>
		object Invoke(Object proxy, MethodInfo method, Object[] parameters);
	}
}
