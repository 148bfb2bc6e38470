/*
 * Holds the plugin's version as separate major, minor and build numbers plus one combined string.
 */
namespace CyneBex {
// ##################################################################################################

class Version {
    public const int _MAJORVERSION = 0;
    public const int _MINORVERSION = 2;
    public const int _BUILDVERSION = 436;
    /// <summary>
    /// Equals the three numbers above joined with dots, so change them together.
    /// </summary>
    public const string _VERSION = "0.2.436";
}

} // End namespace
