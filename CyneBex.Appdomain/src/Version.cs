/*
 * Build version constants; _VERSION joins the major, minor and build numbers with dots.
 */
using System;

namespace CyneBex
{
	
	/// <summary>
	/// building version
	/// </summary>
	internal class Version
	{
		public const int _MAJORVERSION = 0;
		
		public const int _MINORVERSION = 2;
		
		public const int _BUILDVERSION = 968;
		
		public const String _VERSION = "0.2.968";
	}
}
