/*
 * Attributes that mark members for injection of a fixed value or of a named service. IsRequired
 * defaults to true and can be cleared with a named argument, as in IsRequired=false.
 */
using System;
using CyneBex;

namespace CyneBex.Kernel.Runtime {

	[AttributeUsage(AttributeTargets.All)] 
	public class InjectValue : Attribute { 

		public object Value;
		public bool IsRequired;

		public InjectValue(object injectValue) {
			Value = injectValue;
			IsRequired = true;
		}
	}

	[AttributeUsage(AttributeTargets.All)] 
	public class InjectService : Attribute { 

		public string ServiceName;
		public bool IsRequired;

		public InjectService(string injectServiceName) {
			ServiceName = injectServiceName;
			IsRequired = true;
		}
	}
}
