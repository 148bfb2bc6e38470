using System;

namespace CyneBex.Kernel.Aop
{
	/// <summary>
	/// Serializable, so it is copied by value when passed between domains.
	/// </summary>
	[Serializable]
	public struct Invocation {
		public InvocationType invocationType;
		public InvocationTarget invocationTarget;
		public string		  className;
		public string		  methodName;
	}

	public enum InvocationType {
		PRE_INVOCATION,
		POST_INVOCATION
	}
	public enum InvocationTarget {
		CONSTRUCTOR,
		METHOD
	}


	/// <summary>
	/// Returns whether the invocation matches; the call happens only on a match.
	/// </summary>
	public interface IInterceptor
	{
		/// <summary>
		/// Call interception, invocation must match for invocation to happen!
		/// </summary>
		/// <param name="invocation">The description of the method invocation</param>
		bool Interception(Invocation invocation);
	}

	/// <summary>
	/// Reached through reflection, so the name and signature must stay as declared.
	/// </summary>
	public interface IInterceptorHook
	{
		/// <summary>
		/// Called using reflection to invoke interceptor methods
		/// </summary>
		/// <param name="invocation">The description of the method invocation</param>
		bool CallInterceptor(Invocation invocation);

	}
}
