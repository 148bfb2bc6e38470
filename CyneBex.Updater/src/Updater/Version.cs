/*
 * Holds the updater's version as separate numbers and as the string the console header displays.
 */
using System;

namespace CyneBex.Updater
{
    class Version
    {
        #region public constants

        public const int _MAJORVERSION = 0;
        public const int _MINORVERSION = 2;
        public const int _BUILDVERSION = 96;
        public const string _VERSION = "0.2.96";

        #endregion
    }
}
