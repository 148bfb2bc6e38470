using System;
using System.Collections.Generic;
using System.Reflection;
using CyneBex.Kernel.Logging.LogTargets;
using CyneBex.Kernel.Logging.Configuration;

namespace CyneBex.Kernel.Logging {
    /// <summary>
    /// The log manager is the interface between logging users (which want to 
    /// log messages) and log targets (which want to receive messages).
    /// </summary>
    public class LogManagerMx : ISingletonMx<LogManagerMx>, ILogManager {
        public static string DEFAULT_CONFIGURATION_FILENAME = "cynebex.logging.xml";

        /// <summary>
        /// Constructor
        /// </summary>
        public LogManagerMx() {
            // Creating both singletons here starts the background logging thread as soon as the
            // manager exists.
            LogTargetRegistryMx.GetInstance();
            LogMessageHandlerMx.GetInstance();
        }

        /// <summary>
        /// Load configuration by default file name
        /// </summary>
        public void LoadConfiguration() {
             LoadConfiguration(DEFAULT_CONFIGURATION_FILENAME);
        }
        
        /// <summary>
        /// Load configuration from XML file
        /// </summary>
        /// <param name="filename">File name of XML configuration file</param>
        public void LoadConfiguration(string filename) {
             LogConfigurationSystem.LoadConfiguration(filename);
             LogTargetConfiguration[] configurations = LogConfigurationSystem.GetLogTargetConfigurations();
             // Null means no configuration file was ever found.
             if( configurations == null ) {
                 return;
             }

             foreach( LogTargetConfiguration config in configurations ) {
                 // The class name must be resolvable by Type.GetType, i.e. assembly-qualified
                 // unless the type is in this assembly or mscorlib.
                 ILogTarget logTargetInstance = GetLogTargetInstance( config.logTargetClazz );
                 if( logTargetInstance == null ) {
                     // Unknown classes or classes without a public parameterless constructor are
                     // skipped silently.
                     continue;
                 }

                 foreach( KeyValuePair<string,string> attrb in config.logTargetAttributes ) {
                     // Attributes are applied before Register, because Register calls Start and,
                     // for example, the file target opens its file there.
                     this.InvokeAttribute(logTargetInstance, attrb.Key, attrb.Value);
                 }
                 LogTargetRegistryMx.GetInstance().Register( config.logTargetName, logTargetInstance );
             }
        }
        
        /// <summary>
        /// Log the specified ILogMessage object
        /// </summary>
        /// <param name="logMessage">Message to log</param>
        public void Log( ILogMessage logMessage ) {
               LogMessageHandlerMx.GetInstance().Log( logMessage );
        }

        /// <summary>
        /// Log a simple string message
        /// </summary>
        /// <param name="message">Message to be logged</param>
        /// <param name="category">Category that the message belongs to (can be NULL)</param>
        /// <param name="logLevel">See CyneBex.Kernel.Logging.ELogLevel</param>
        /// <param name="innerException">Only if this message is logged during handling another exception, specify it here (otherwise NULL)</param>
        public void Log( string message, object[] messageParam, ELogLevel logLevel, string category, System.Exception innerException, System.DateTime messageTime ) {
               // String.Format throws on a format string whose placeholders exceed messageParam,
               // or on literal braces.
               ILogMessage logMessage = new LogMessage(String.Format(message, messageParam), category, logLevel, innerException, messageTime, 0 );
               this.Log(logMessage);
        }

        /// <summary>
        /// See IDisposableMx interface: DoCleanupManagedResources()
        /// </summary>
        protected override void DoCleanupManagedResources() {
            // The handler is disposed first so queued messages are delivered while targets are
            // still registered.
            LogMessageHandlerMx.GetInstance().Dispose();
            LogTargetRegistryMx.GetInstance().Dispose();
         }
        
        /// <summary>
        /// See IDisposableMx interface: DoCleanupUnmanagedResources()
        /// </summary>
        protected override void DoCleanupUnmanagedResources() {
        }

        #region Private Stuff

        /// <summary>
        /// Instanciates the class from the global statement, and return the instance as an ILogTarget interface.
        /// </summary>
        /// <param name="clazz">Global (= incl. namespace) class name of the log target class</param>
        /// <returns>Instance of the log target class</returns>
        private ILogTarget GetLogTargetInstance(string clazz) {
            // This message only reaches targets that were already registered before this one.
            LogManagerMx.GetInstance().Log("Creating new log target instance [clazz: {0}].", new object[] { clazz }, ELogLevel.DEBUG, CyneBex.Resources.CommonStrings.DEFAULT_LOG_CATEGORY, null, DateTime.Now);
            // Case-sensitive lookup; returns null instead of throwing when the type is not found.
            System.Type clazzType = Type.GetType(clazz, false, false);
            if (clazzType != null) {
                ConstructorInfo clazzCtor = clazzType.GetConstructor(new Type[] { });
                if (clazzCtor != null) {
                    // The cast throws if the configured class does not derive from ILogTarget.
                    return (ILogTarget)clazzCtor.Invoke(new object[] { });
                }
            }
            return null;
        }

        /// <summary>
        /// Invokes a method of the passed log target object to set an attribute value, for example the "m_LogFilename" member variable of the LogTargetFile object
        /// </summary>
        /// <param name="logTargetInstance">Log target object to invoke for</param>
        /// <param name="attributeName">Name of the attribute (e.g. "logFilename")</param>
        /// <param name="attributeValue">Value of the attribute to set</param>
        private void InvokeAttribute(ILogTarget logTargetInstance, string attributeName, string attributeValue) {
            // Empty names or values are ignored, so an attribute cannot set a value to an empty
            // string.
            if (logTargetInstance == null || attributeName == null || attributeName.Length == 0 || attributeValue == null || attributeValue.Length == 0) {
                return;
            }

            LogManagerMx.GetInstance().Log("Invoke attribute value into log target instance [clazz: {0}, name: {1}, value: {2}].", new object[] { logTargetInstance.GetType().FullName, attributeName, attributeValue }, ELogLevel.DEBUG, Resources.CommonStrings.DEFAULT_LOG_CATEGORY, null, DateTime.Now);

            // Setter names are built as "Set" plus the name with its first letter upper-cased,
            // e.g. "logFilename" becomes "SetLogFilename".
            attributeName = attributeName.Substring(0, 1).ToUpper() + attributeName.Substring(1);
                // Throws AmbiguousMatchException if the target has overloads with this name.
                MethodInfo method = logTargetInstance.GetType().GetMethod("Set" + attributeName);
                if (method != null) {
                    ParameterInfo[] parameters = method.GetParameters();
                    // Only setters with exactly one parameter are invoked; anything else is
                    // skipped.
                    if (parameters.Length != 1) {
                        return;
                    }
                    ParameterInfo param = parameters[0];
                    // The string is converted to the parameter type, so for example an int setter
                    // needs a numeric value.
                    object valueConverted = Convert.ChangeType(attributeValue, param.ParameterType);
                    method.Invoke(logTargetInstance, new object[] { valueConverted });
                }
        }
        #endregion
    }
}
