/*
 * Holds the version numbers. _VERSION appears in the console header.
 */
using System;

namespace CyneBex
{
	class Version
	{
		public const int	_MAJORVERSION	= 0;
		public const int	_MINORVERSION	= 2;
        public const int _BUILDVERSION = 1266;
        public const string _VERSION = "0.2.1266";
    }
}
