/*
 * Keeps an application-wide table from a type's full name to the type, filled by Add. GetMethod
 * finds a method of a registered type by comparing the text of each MethodInfo with a signature
 * string. Both methods lock the table's SyncRoot, and a type must be added before its methods can
 * be looked up.
 */
using System;
using System.Reflection;
using System.Collections;

namespace CyneBex.Kernel.Appdomain.DynamicProxy {

    /// <summary>
    /// Retrieves metadata for a given type at application scope
    /// </summary>
    public class MetaDataFactory {
        private static Hashtable typeMap = new Hashtable();

        private MetaDataFactory() {
        }

        /// <summary>
        /// Null types are ignored, and a later type with an already registered full name is
        /// dropped, so the first registration wins.
        /// </summary>
        public static void Add(Type interfaceType) {
            if (interfaceType != null) {
                lock (typeMap.SyncRoot) {
                    if (!typeMap.ContainsKey(interfaceType.FullName)) {
                        typeMap.Add(interfaceType.FullName, interfaceType);
                    }
                }
            }
        }

        public static MethodInfo GetMethod(string name, string methodSignature) {
            Type type = null;

            lock (typeMap.SyncRoot) {
                type = (Type)typeMap[name];
            }

            // The lock covers only the table read; the reflection scan runs outside it.
            MethodInfo[] methods = type.GetMethods();
            foreach (MethodInfo m in methods) {
                // Matching uses MethodInfo.ToString, so the signature must be in that form, such
                // as "Void Run(Int32)"; the first match is returned, or null when none matches.
                if (m.ToString().Equals(methodSignature)) {
                    return m;
                }
            }

            return null;
        }
    }
}
