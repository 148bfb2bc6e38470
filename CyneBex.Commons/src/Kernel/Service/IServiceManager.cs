using System;
using CyneBex;
using CyneBex.Kernel.Appdomain;

namespace CyneBex.Kernel.Service {

	public interface IServiceManager {

		// Checks available services in ALL appdomains!
		// returns type or null
		object GetService(string serviceName);
	
	}// eof interface IServiceManager

	/// <summary>
	/// Serializable, so CreateTypeInstance can return it by value from another domain.
	/// </summary>
	[Serializable]
	public struct ServiceAttribute {
		public string attributeName;
		public string attributeType;
		public object attributeValue;
		public bool isRequired;
		public bool isInjected;
		public string injectedServiceName;
	}
}
