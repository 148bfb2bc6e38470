/*
 * The version string is a separate literal, so update it along with the three numbers.
 */
using System;

namespace CyneBex {
	
	internal class Version {

		public const int _MAJORVERSION = 0;
		public const int _MINORVERSION = 2;
		public const int _BUILDVERSION = 928;
		public const string _VERSION = "0.2.928";

	} // eof [class] Version
}
