/*
 * Extends the generic registry so that log targets are started when registered and stopped when
 * removed, logging each change through the log manager.
 */
using System;
using CyneBex.Resources;

namespace CyneBex.Kernel.Logging {
    /// <summary>
    /// Registry that administers all registered log targets
    /// </summary>
    public class LogTargetRegistryMx : IRegistryMx<ILogTarget, LogTargetRegistryMx> {
        /// <summary>
        /// See IRegistryMx interface: Register()
        /// </summary>
        public override void Register(string name, ILogTarget registryObject) {
            LogManagerMx.GetInstance().Log("Registered log target '{0}' for '{1}'", new object[] { registryObject.GetType().FullName, name }, ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY, null, DateTime.Now );
            // Start runs before the base registration, so a target is started before the registry
            // can hand it out.
            registryObject.Start();
            base.Register(name, registryObject);
        }

        /// <summary>
        /// See IRegistryMx interface: Unregister()
        /// </summary>
        public override void Unregister(string name) {
            LogManagerMx.GetInstance().Log("Unregistered log target '{0}'", new object[] { name }, ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY, null, DateTime.Now );
            // The target is looked up before base removal; a name with no target skips Stop but
            // still goes to the base Unregister.
            ILogTarget logTarget = base.GetObject(name);
            if (logTarget != null) {
                logTarget.Stop();
            }
            base.Unregister(name);
        }
    }
}
