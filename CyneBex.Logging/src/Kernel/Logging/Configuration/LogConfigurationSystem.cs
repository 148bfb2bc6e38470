/*
 * Reads an XML logging configuration file and turns each logtarget element into a
 * LogTargetConfiguration holding its name, class and attribute pairs, kept in a static array that
 * GetLogTargetConfigurations returns. A missing file leaves the previous array untouched;
 * otherwise XmlSerializer fills the OM classes and a new array replaces the old one. A
 * deserialization error reaches the caller after both readers are closed, and the old array is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CyneBex.Kernel.Logging.Configuration {
    struct LogTargetConfiguration {
        public string logTargetName;
        public string logTargetClazz;
        public Dictionary<string, string> logTargetAttributes;
    };

    class LogConfigurationSystem {

        /// <summary>
        /// Null until a file has loaded, so callers must check for null.
        /// </summary>
        static LogTargetConfiguration[] m_LogTargets = null;
        
        public static void LoadConfiguration(string filename) {
             if (!File.Exists(filename)) {
                 return;
             }

             LogManagerMx.GetInstance().Log("Loading configuration file '{0}'.", new object[] { filename }, ELogLevel.INFO, CyneBex.Resources.CommonStrings.DEFAULT_LOG_CATEGORY, null, DateTime.Now);
             StreamReader fileStreamReader = new StreamReader(filename);
             XmlReaderSettings readerSettings = new XmlReaderSettings();
             // A DTD in the file makes the reader throw, and with no resolver no external entities
             // are fetched.
             readerSettings.DtdProcessing = DtdProcessing.Prohibit;
             readerSettings.XmlResolver = null;
             XmlReader xmlReader = XmlReader.Create(fileStreamReader, readerSettings);
             
            // Deserializes the configuration data object into a configuration structure for use within this engine
            OM.configuration cfgData;
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(OM.configuration));
                cfgData = (OM.configuration)serializer.Deserialize(xmlReader);
            } finally {
                // Both readers are closed even when the file does not deserialize.
                xmlReader.Close();
                fileStreamReader.Close();
            }
            fileStreamReader = null;

            m_LogTargets = new LogTargetConfiguration[cfgData.logtarget.Length];
            for (int i = 0; i < cfgData.logtarget.Length; i++) {
                OM.logtarget cfgLogTarget = cfgData.logtarget[i];
                LogTargetConfiguration logTargetConfig = new LogTargetConfiguration();
                // These defaults stay when the element lacks a name or class or leaves it empty.
                logTargetConfig.logTargetName = "";
                logTargetConfig.logTargetClazz = "";
                logTargetConfig.logTargetAttributes = new Dictionary<string,string>();
                

                if (cfgLogTarget.name != null && cfgLogTarget.name.Length > 0) {
                    logTargetConfig.logTargetName = cfgLogTarget.name;
                }

                if (cfgLogTarget.@class != null && cfgLogTarget.@class.Length > 0) {
                    logTargetConfig.logTargetClazz = cfgLogTarget.@class;
                }
                // The struct is copied into the array here; attributes added below still reach the
                // copy because the dictionary is shared by reference.
                m_LogTargets[i] = logTargetConfig;

                if( cfgLogTarget.attribute == null ) {
                    continue;
                }
                foreach( OM.attribute cfgLogTargetAttribute in cfgLogTarget.attribute ) {
                    string key = cfgLogTargetAttribute.name;
                    string val = cfgLogTargetAttribute.value;
                    // Add throws on a repeated attribute name within one target, or on a missing
                    // name.
                    logTargetConfig.logTargetAttributes.Add(key, val );
                }
            }
         }

        public static LogTargetConfiguration[] GetLogTargetConfigurations() {
            return m_LogTargets;
        }
    }
}
