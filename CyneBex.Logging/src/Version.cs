/*
 * Version number kept as integer constants and as one matching dotted string.
 */
using System;

namespace CyneBex {
    class Version
    {
        public const int _MAJORVERSION = 0;
        public const int _MINORVERSION = 2;
        public const int _BUILDVERSION = 608;
        public const string _VERSION = "0.2.608";
    }
}
