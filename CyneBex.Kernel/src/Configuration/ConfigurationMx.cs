using System;
using System.IO;
using System.Xml.Serialization;
using CyneBex;
using CyneBex.Kernel.Configuration.OM;
using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Configuration
{
    /// <summary>
    /// This is the main configuration class inside the CyneBex kernel.
    /// This class could be used to configure and modify the kernel behaviour.
    /// </summary>
    internal class ConfigurationMx : ISingletonMx<ConfigurationMx>
    {
        /// <summary>
        /// The configuration documement read from the file system.
        /// This is a direct object model map of the configuration DTD definition.
        /// </summary>
        private configuration m_ConfigurationDocument = null;

        /// <summary>
        /// The kernel configuration, extracted from the configuration document
        /// while loading the configuration.
        /// </summary>
        private KernelConfiguration m_KernelConfiguration;

        /// <summary>
        /// The default deployment scanner configuration, extracted from the configuration
        /// document while loading the configuration.
        /// </summary>
        private DeploymentScannerConfiguration[] m_DeploymentScannerConfiguration = null;

        /// <summary>
        /// Creates and initializes a new instance of the CyneBex configuration.
        /// </summary>
        public ConfigurationMx()
        {
        }

        /// <summary>
        /// Checks wether there is an attribute inside the given attributes list with
        /// the same name as defined inside attributeName.
        /// </summary>
        /// <param name="attributes"> An array of attributes to map the name on.</param>
        /// <param name="attributeName"> The attribute tho find.</param>
        /// <returns> A boolean flag wether the attribute was found or not.</returns>
        private Boolean HasAttribute(attribute[] attributes, String attributeName)
        {
            // A null attribute list counts as having no attributes, so the caller keeps its
            // default value.
            if (attributes != null)
            {
                foreach (attribute currentAttribute in attributes)
                {
                    // The name match is exact and case sensitive, and the first attribute with
                    // that name wins.
                    if (String.Equals(currentAttribute.name, attributeName, StringComparison.InvariantCulture))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This method will use the reflection framework to set a configuration value to it's
        /// appropriate found type. This is necessary since the DTD which defines the
        /// configuration file can only serialize configuration values as strings.
        /// </summary>
        /// <param name="attributes"> A list of attributes to search for the given name.</param>
        /// <param name="attributeName"> The name of the attribute to find.</param>
        /// <returns>The casted object corresponding to the nomally type defined.</returns>
        private Object GetAttributeValue(attribute[] attributes, String attributeName)
        {
            // Callers check HasAttribute first, which also covers a null attributes array; this
            // loop needs a non-null array.
            foreach (attribute currentAttribute in attributes)
            {
                if (String.Equals(currentAttribute.name, attributeName, StringComparison.InvariantCulture))
                {
                    // A type name that cannot be resolved returns null here rather than throwing.
                    // The name must match case exactly, for example "System.Int32".
                    Type currentType = Type.GetType(currentAttribute.type, false, false);

                    if (currentType != null)
                    {
                        // This parses the string text into the resolved type, so "30" with type
                        // System.Int32 becomes the boxed integer 30. Text that does not parse
                        // throws FormatException.
                        return Convert.ChangeType(currentAttribute.value, currentType);
                    }
                    else
                    {
                        /* This is the case where somebody has forgot to
                         * add an assembly reference to a certain type. */
                        return currentAttribute.value;
                    }
                }
            }
            // Null means that no attribute carries the name.
            return null;
        }

        /// <summary>
        /// This method will read out the kernel constants from the configuration document read
        /// from the file system. This will initialize the structure m_KernelConfiguration to
        /// the values defined inside the configuration file.
        /// </summary>
        private void ReadKernelConfiguration(configurationset configurationNode)
        {
            // Every load builds a new object and fills in all defaults first, so any attribute
            // missing from the file keeps its default.
            m_KernelConfiguration = new KernelConfiguration();

            m_KernelConfiguration.temporaryDirectory
                = CommonStrings.CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY_DEFAULT;
            m_KernelConfiguration.staticLibPath
                = CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_PATH_DEFAULT;
            m_KernelConfiguration.staticLibSearchRecursive
                = CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_SEARCH_RECURSIVE_DEFAULT;
            // This is an empty array rather than null, so consumers can always enumerate the
            // injected libraries.
            m_KernelConfiguration.injectedLibs = new String[0];

            // A configuration set without a kernel element yields the defaults only.
            if (configurationNode.kernel == null)
            {
                return;
            }

            if (HasAttribute(configurationNode.kernel.attribute,
                             CommonStrings.CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY))
            {
                m_KernelConfiguration.temporaryDirectory = (String)GetAttributeValue(configurationNode.kernel.attribute,
                                                                                      CommonStrings.CONFIGURATION_KERNEL_TEMPORARY_DIRECTORY);
            }

            if (HasAttribute(configurationNode.kernel.attribute,
                             CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_PATH))
            {
                m_KernelConfiguration.staticLibPath = (String)GetAttributeValue(configurationNode.kernel.attribute,
                                                                                CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_PATH);
            }

            if (HasAttribute(configurationNode.kernel.attribute,
                             CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_SEARCH_RECURSIVE))
            {
                // The unboxing cast only works when the attribute's type resolves to
                // System.Boolean. If the type is unresolved, the raw string comes back and this
                // cast throws InvalidCastException.
                m_KernelConfiguration.staticLibSearchRecursive = (Boolean)GetAttributeValue(configurationNode.kernel.attribute,
                                                                                            CommonStrings.CONFIGURATION_KERNEL_STATIC_LIB_SEARCH_RECURSIVE);
            }

            if (configurationNode.kernel.injectedlibs != null
                && configurationNode.kernel.injectedlibs.Length > 0)
            {
                // Only the library values are copied; the rest of the element is dropped.
                m_KernelConfiguration.injectedLibs = new String[configurationNode.kernel.injectedlibs.Length];

                for (int i = 0; i < configurationNode.kernel.injectedlibs.Length; i++)
                {
                    m_KernelConfiguration.injectedLibs[i] = configurationNode.kernel.injectedlibs[i].value;
                }
            }
        }

        /// <summary>
        /// This method will read out the deployment scanner constants from the configuration document read
        /// from the file system. This will initialize the structure m_DeploymentScannerConfiguration to
        /// the values defined inside the configuration file.
        /// </summary>
        private void ReadDeploymentScannerConfiguration(configurationset configurationNode)
        {
            // A set without scanner elements gives an empty array, never null.
            if (configurationNode.deploymentscanner == null)
            {
                m_DeploymentScannerConfiguration = new DeploymentScannerConfiguration[0];
                return;
            }

            // There is one configuration entry per scanner element, in document order.
            m_DeploymentScannerConfiguration = new DeploymentScannerConfiguration[configurationNode.deploymentscanner.Length];
            /* Load the default deployment scanner parameters */
            for (int i = 0; i < configurationNode.deploymentscanner.Length; i++)
            {
                deploymentscanner currentDeploymentScanner = configurationNode.deploymentscanner[i];

                DeploymentScannerConfiguration currentScannerConfiguration;
                currentScannerConfiguration = new DeploymentScannerConfiguration();
                currentScannerConfiguration.name = currentDeploymentScanner.name;
                currentScannerConfiguration.targetDir
                    = CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_TARGET_DIR_DEFAULT;
                currentScannerConfiguration.searchInterval
                    = CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SCAN_INTERVAL_DEFAULT;
                currentScannerConfiguration.searchRecursive
                    = CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SEARCH_RECURSIVE_DEFAULT;

                if (HasAttribute(currentDeploymentScanner.attribute,
                                 CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_TARGET_DIR))
                {
                    currentScannerConfiguration.targetDir = (String)GetAttributeValue(currentDeploymentScanner.attribute,
                                                                                      CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_TARGET_DIR);
                }
                if (HasAttribute(currentDeploymentScanner.attribute,
                                 CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SCAN_INTERVAL))
                {
                    // The attribute type must resolve to System.Int32 for this unboxing cast to
                    // succeed.
                    currentScannerConfiguration.searchInterval = (Int32)GetAttributeValue(currentDeploymentScanner.attribute,
                                                                                          CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SCAN_INTERVAL);
                }
                if (HasAttribute(currentDeploymentScanner.attribute,
                                 CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SEARCH_RECURSIVE))
                {
                    currentScannerConfiguration.searchRecursive = (Boolean)GetAttributeValue(currentDeploymentScanner.attribute,
                                                                                             CommonStrings.CONFIGURATION_DEPLOYMENTSCANNER_SEARCH_RECURSIVE);
                }
                m_DeploymentScannerConfiguration[i] = currentScannerConfiguration;
            }
        }

        /// <summary>
        /// Opens the given configuration file and loads it's content into the managed
        /// configuration document. The configuration set will be read from there and set up
        /// into internal configuration documents.
        /// </summary>
        /// <param name="filename"> The file to load.</param>
        /// <param name="configurationName"> The configuration set to use.</param>
        public void LoadFile(String filename, String configurationName)
        {
            // A missing file is ignored silently, and any previously loaded configuration stays in
            // place. Before the first successful load, the getters return null.
            if (!File.Exists(filename))
            {
                return;
            }

            Logger.Log(@"Loading configuration file '{0}'.", new Object[] { filename }, ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY);

            /* Load the configuration of the file */
            using (StreamReader configurationFile = new StreamReader(filename))
            {
                XmlSerializer configurationLoader = new XmlSerializer(
                    typeof(CyneBex.Kernel.Configuration.OM.configuration));
                // Malformed XML makes the serializer throw, and that exception propagates to the
                // caller once the file is closed.
                m_ConfigurationDocument = (CyneBex.Kernel.Configuration.OM.configuration)configurationLoader.Deserialize(configurationFile);
            }

            configurationset targetConfigurationSet = null;

            if (m_ConfigurationDocument.configurationset != null)
            {
                foreach (configurationset currentConfigurationSet in m_ConfigurationDocument.configurationset)
                {
                    // Set names are compared case sensitively, and the first set with a matching
                    // name is used.
                    if (currentConfigurationSet.name.Equals(configurationName))
                    {
                        targetConfigurationSet = currentConfigurationSet;
                        break;
                    }
                }
            }

            // The file exists but holds no matching set, so loading fails outright instead of
            // falling back to defaults.
            if (targetConfigurationSet == null)
            {
                throw new Exception("No valid configuration-set name specified or not able to find configuration-set '" + configurationName + "'.");
            }

            // The two readers are independent, so their order does not matter.
            ReadKernelConfiguration(targetConfigurationSet);
            ReadDeploymentScannerConfiguration(targetConfigurationSet);
        }

        /// <summary>
        /// Returns the kernel configuration, containing values for the kernel.
        /// </summary>
        /// <returns> The kernel configuration.</returns>
        public static KernelConfiguration GetKernelConfiguration()
        {
            // The static accessors read through the singleton, so they see whatever the last
            // successful LoadFile produced.
            return GetInstance().m_KernelConfiguration;
        }

        /// <summary>
        /// Return the deployment scanner configuration, containing the values for all
        /// deployment scanners.
        /// </summary>
        /// <returns> The deployment scanner configuration.</returns>
        public static DeploymentScannerConfiguration[] GetDeploymentScannerConfiguration()
        {
            return GetInstance().m_DeploymentScannerConfiguration;
        }

        /// <summary>
        /// Cleans up all managed resources occupied by this instance and all of
        /// it's sub instances.
        /// </summary>
        protected override void DoCleanupManagedResources()
        {
            m_ConfigurationDocument = null;
            m_DeploymentScannerConfiguration = null;
        }

        /// <summary>
        /// Cleans up all unmanaged resources occupied by this instance and all of
        /// it's sub instances.
        /// </summary>
        protected override void DoCleanupUnmanagedResources()
        {
        }
    }
}
