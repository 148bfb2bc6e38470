/*
 * Holds the category string the logging code gives its own messages.
 */
namespace CyneBex.Resources {
    class CommonStrings {
       public static string DEFAULT_LOG_CATEGORY = "Logging";
    }
}
