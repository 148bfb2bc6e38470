using System.IO;
using System.Runtime.Remoting;

using CyneBex.Kernel.Service;

namespace CyneBex.Kernel.Appdomain {
	/// <summary>
	/// Operations on one isolated domain, with instances addressed by instanceName across calls.
	/// The typeNames and values arrays are parallel argument lists.
	/// </summary>
	public interface IAppDomain {

		IAppDomain GetParentAppDomain();

		/// Makes all required infos on static libraries available in the appdomain
		void AddStaticLib(FileInfo staticLib);
		void RemoveStaticLib(FileInfo staticLib);

		// loads an assembly into memory
		void LoadAssembly(FileInfo fileInfo);

		string[] GetLoadedAssemblies();

		// Checks for any matching type in the given appdomain
		bool HasType(string clazz, string assemblyVersion);

		// returns the injected attributes of the instance
		ServiceAttribute[] CreateTypeInstance(string clazz, string[] typeNames, object[] values, string instanceName);

		// destroys an object and unloads it maybe from the appdomain
		void DestroyTypeInstance(string instanceName);

		// calls method of instance with given arguments
		void CallInstanceMethod(string instanceName, string methodName, string[] typeNames, object[] values);

		// injects attribute in a remote object, retrieved by URL!
		void InjectAttribute(string instanceName, string attributeName, string typeName, object value);

		// gets the remote object or instance anyway, well the proxy of it
		object GetRemoteProxyInstance(string instanceName);

	}
}
