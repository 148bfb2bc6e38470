using System;

namespace CyneBex.Kernel.Reflection
{
	/// <summary>
	/// Argument value paired with the type names used to match it by reflection.
	/// </summary>
	public struct Parameter
	{
		public Object value;
		public String[] implementedTypeNames;
	}
}
