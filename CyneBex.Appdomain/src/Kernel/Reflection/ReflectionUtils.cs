/*
 * Finds, calls and constructs members by reflection, and wraps arguments that cross between
 * application domains. Type lookups scan every assembly loaded in the current domain, optionally
 * filtered by a version prefix. GetMethod and GetAttributeSetter turn Parameter records into lists
 * of candidate types and pick a matching public method. Invoke, InvokeConstructor and SetAttribute
 * pass each Parameter value through DynamicObjectCast when it does not already fit the target
 * type. The Prepare methods replace arguments with dynamic proxy instances from
 * DynamicProxyFactoryMx that wrap RemoteProxy or LocalProxy objects, and
 * ExtractAttributeAnnotations turns InjectValue and InjectService markers on fields into
 * ServiceAttribute records.
 */
using CyneBex.Kernel.Appdomain.DynamicProxy;
using CyneBex.Kernel.Appdomain;
using CyneBex.Kernel.Service;
using CyneBex.Kernel.Runtime;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System;

namespace CyneBex.Kernel.Reflection {
    /// <summary>
    /// Utility operations for manipulating objects and introspecting code using the reflection framework.
    /// NOTE: Method and constructor/attribute parameters are considered in the order they appear and are grouped 
    /// together in a parameter array
    /// </summary>
    public class ReflectionUtils {
        /// <summary>
        /// Matches only public members, instance or static; FlattenHierarchy adds public static
        /// members of base classes.
        /// </summary>
        private static BindingFlags METHOD_BINDING_FLAGS = BindingFlags.Instance
            | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Adds non-public members for field lookups, though GetFields still returns no private
        /// fields declared on base classes.
        /// </summary>
        private static BindingFlags GET_ALL_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static
            | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        private static string SETTER_METHOD_PREFIX = "Set";

        /// <summary>
        /// Resolved once by name, so the generic method below must stay private, static and named
        /// DynamicCast; otherwise this field is null and every MakeGenericMethod call on it throws.
        /// </summary>
        private static MethodInfo DYNAMIC_CAST = typeof(ReflectionUtils).GetMethod("DynamicCast",
            BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Use this to signify a function with no parameters
        /// </summary>
        public static Type[] EMPTY_TYPES = new Type[0];

        /// <summary>
        /// Shared empty argument array, the object counterpart of EMPTY_TYPES.
        /// </summary>
        public static object[] EMPTY_OBJECTS = new object[0];

        #region GENERIC CAST METHODS
        /// <summary>
        /// For value types, Convert.ChangeType is tried first, so the string "42" becomes the int
        /// 42. Anything it cannot convert, and every reference type, takes a plain cast, which
        /// throws InvalidCastException when the object is not a T.
        /// </summary>
        private static T DynamicCast<T>(object o) {
            if (typeof(T).IsValueType) {
                try {
                    return (T)Convert.ChangeType(o, typeof(T));
                } catch {
                    ; // Not convertible, fall through to a plain cast
                }
            }

            return (T)o;
        }
        #endregion

        #region TYPE MANIPULATION METHODS
        public static Type[] GetLoadedTypes() {
            return GetLoadedTypes(null);
        }

        public static Type[] GetLoadedTypes(string assemblyVersion) {
            List<Type> types = new List<Type>();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type[] assemblyTypes;

            foreach (Assembly assembly in assemblies) {
                if (assemblyVersion == null || assembly.GetName().Version.ToString(4).StartsWith(assemblyVersion)
                    && assemblyVersion.Length <= assembly.GetName().Version.ToString(4).Length) {

                    assemblyTypes = assembly.GetTypes();
                    foreach (Type type in assemblyTypes) {
                        types.Add(type);
                    }
                }
            }

            return types.ToArray();
        }

        public static Type GetTypeForName(string typeName) {
            return GetTypeForName(typeName, null);
        }

        /// <summary>
        /// Uses the same version filter and returns the first type whose FullName equals typeName
        /// exactly, in the order GetAssemblies lists the assemblies, or null when none matches.
        /// Nested types carry '+' in their FullName.
        /// </summary>
        public static Type GetTypeForName(string typeName, string assemblyVersion) {

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type[] assemblyTypes;

            foreach (Assembly assembly in assemblies) {
                if (assemblyVersion == null || assembly.GetName().Version.ToString(4).StartsWith(assemblyVersion)
                    && assemblyVersion.Length <= assembly.GetName().Version.ToString(4).Length) {

                    assemblyTypes = assembly.GetTypes();
                    foreach (Type type in assemblyTypes) {
                        if (type.FullName.Equals(typeName)) {
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        public static string[] GetLoadedTypeNames() {
            List<string> names = new List<string>();

            Type[] types = GetLoadedTypes(null);

            foreach (Type type in types) {
                names.Add(type.FullName);
            }

            return names.ToArray();
        }

        /// <summary>
        /// Value types try Convert.ChangeType and then the generic cast; reference types go
        /// straight to the generic cast. Failures come back from MethodInfo.Invoke as exceptions
        /// and are turned into null, so a null result can mean either a null input or a failed
        /// conversion.
        /// </summary>
        public static object DynamicObjectCast(object value, Type type) {
            MethodInfo castMethodInfo;

            if (type.IsValueType) {
                try {
                    return Convert.ChangeType(value, type);
                } catch {
                    ; // Not convertible, fall back to the generic cast
                    castMethodInfo = DYNAMIC_CAST.MakeGenericMethod(new Type[] { type });
                    try {
                        return castMethodInfo.Invoke(null, new object[] { value });
                    } catch {
                        ; // The value cannot be cast to the requested type
                        return null;
                    }
                }
            } else {
                castMethodInfo = DYNAMIC_CAST.MakeGenericMethod(new Type[] { type });
                try {
                    return castMethodInfo.Invoke(null, new object[] { value });
                } catch {
                    ; // The value cannot be cast to the requested type
                    return null;
                }
            }
        }
        #endregion

        #region REFLECTION METHODS
        public static MethodInfo GetAttributeSetter(Type targetType, string attributeName, Parameter[] parameters) {
            if (attributeName == null || attributeName.Length == 0) {
                return null;
            }

            // The first character is upper-cased and prefixed with "Set", so "count" becomes
            // "SetCount" and "x" becomes "SetX".
            string setterMethodName = SETTER_METHOD_PREFIX + attributeName.Substring(0, 1).ToUpper();
            if (attributeName.Length > 1) {
                setterMethodName += attributeName.Substring(1);
            }

            return GetMethod(targetType, setterMethodName, parameters);
        }

        /// <summary>
        /// Each Parameter becomes the list of its implemented type names resolved through
        /// GetTypeForName. Names that are not loaded are dropped, so a parameter whose names all
        /// fail resolves to an empty list, which then matches any parameter type.
        /// </summary>
        public static MethodInfo GetMethod(Type targetType, string methodName, Parameter[] methodParameters) {
            Type[][] methodParameterTypes = new Type[methodParameters.Length][];
            for (int i = 0; i < methodParameters.Length; i++) {
                Parameter parameter = methodParameters[i];

                List<Type> implementedTypes = new List<Type>();
                Type parameterType;
                foreach (string name in parameter.implementedTypeNames) {
                    parameterType = GetTypeForName(name);
                    if (parameterType != null) {
                        implementedTypes.Add(parameterType);
                    }
                }

                methodParameterTypes[i] = implementedTypes.ToArray();
            }

            return GetMethod(targetType, methodName, methodParameterTypes);
        }

        /// <summary>
        /// Returns the first public method with the given name and parameter count where, at every
        /// position, each candidate type is assignable to the declared parameter type. For example,
        /// the candidates {Int32} match a parameter of type object or int but not string. Overloads
        /// are tried in GetMethods order, so the earlier one found wins.
        /// </summary>
        public static MethodInfo GetMethod(Type targetType, string methodName, Type[][] methodParameterTypes) {
            MethodInfo[] methods = targetType.GetMethods(METHOD_BINDING_FLAGS);

            foreach (MethodInfo method in methods) {
                if (method.Name.Equals(methodName) && method.GetParameters().Length == methodParameterTypes.Length) {

                    bool isMatch = true;
                    foreach (ParameterInfo p in method.GetParameters()) {
                        // When a position has an empty candidate list, this loop body never runs
                        // and the position counts as a match.
                        foreach (Type t in methodParameterTypes[p.Position]) {
                            if (!p.ParameterType.IsAssignableFrom(t)) {
                                isMatch = false;
                                break;
                            }
                        }

                        if (!isMatch) {
                            break;
                        }
                    }

                    if (isMatch) {
                        return method;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first Parameter is used. Its value is stored as is when its runtime type fits
        /// the field; otherwise it goes through DynamicObjectCast, and null is stored if the
        /// conversion fails.
        /// </summary>
        public static void SetAttribute(object targetInstance, System.Reflection.FieldInfo fieldInfo,
            Parameter[] methodParameters) {

            if (fieldInfo.FieldType.IsAssignableFrom(methodParameters[0].value.GetType())) {
                fieldInfo.SetValue(targetInstance, methodParameters[0].value);
            } else {
                fieldInfo.SetValue(targetInstance, DynamicObjectCast(methodParameters[0].value, fieldInfo.FieldType));
            }
        }

        /// <summary>
        /// Arguments are placed by the method's declared parameter positions. A value that already
        /// fits is passed as is, and any other value is converted and may become null. The array
        /// length follows methodParameters, so a count different from the method's makes the
        /// invocation throw.
        /// </summary>
        public static object Invoke(object targetObject, MethodInfo methodInfo, Parameter[] methodParameters) {
            object[] parameters = new object[methodParameters.Length];
            object methodParameter;

            foreach (ParameterInfo p in methodInfo.GetParameters()) {
                methodParameter = methodParameters[p.Position].value;
                if (p.ParameterType.IsAssignableFrom(methodParameter.GetType())) {
                    parameters[p.Position] = methodParameter;
                } else {
                    parameters[p.Position] = DynamicObjectCast(methodParameter, p.ParameterType);
                }
            }

            return Invoke(targetObject, methodInfo, parameters);
        }

        /// <summary>
        /// Exceptions thrown by the target method arrive wrapped in TargetInvocationException.
        /// </summary>
        public static object Invoke(object targetObject, MethodInfo methodInfo, object[] parameters) {
            return methodInfo.Invoke(targetObject, parameters);
        }

        public static object InvokeConstructor(Type targetType, Parameter[] constructorParameters) {
            object[] parameters = new object[constructorParameters.Length];
            for (int i = 0; i < constructorParameters.Length; i++) {
                object current = constructorParameters[i].value;
                // Each argument's target type comes from its first implemented type name only.
                // Activator.CreateInstance then picks the constructor from the runtime types of
                // the prepared arguments.
                Type implementedParameterType = GetTypeForName(constructorParameters[i].implementedTypeNames[0]);
                if (implementedParameterType.IsAssignableFrom(current.GetType())) {
                    parameters[i] = current;
                } else {
                    parameters[i] = DynamicObjectCast(current, implementedParameterType);
                }
            }

            return Activator.CreateInstance(targetType, parameters);
        }

        /// <summary>
        /// A non-null argument is wrapped when its declared type is neither primitive nor a value
        /// type and is not declared in mscorlib. A dynamic proxy type is made for the declared
        /// type, and its instance wraps a RemoteProxy holding the real object and the interceptor
        /// hook from AppDomainProxy. Null values, value types and mscorlib types such as string
        /// pass through unchanged.
        /// </summary>
        public static object PrepareObjectForRemoteAccess(ParameterInfo methodParameterInfo,
            object methodParameter) {

            if (methodParameter != null && !methodParameterInfo.ParameterType.IsPrimitive
                && !methodParameterInfo.ParameterType.IsValueType
                && !Path.GetFileNameWithoutExtension(methodParameterInfo.ParameterType.Assembly.Location).Equals("mscorlib")) {
                Type dynamicProxyType = DynamicProxyFactoryMx.GetInstance().CreateDynamicProxy(methodParameterInfo.ParameterType);
                RemoteProxy proxy = new RemoteProxy(methodParameter, AppDomainProxy.GetInterceptorHook());
                return Activator.CreateInstance(dynamicProxyType, new object[] { proxy });
            }
            return methodParameter;
        }

        public static object[] PrepareObjectsForRemoteAccess(ParameterInfo[] methodParameterInfos,
            object[] methodParameters) {

            // The clone leaves the caller's array untouched, and any position without a
            // ParameterInfo keeps its original value. The clone is shallow, so the argument
            // objects themselves are shared.
            object[] preparedMethodParameters = (object[])methodParameters.Clone();
            foreach (ParameterInfo methodParameterInfo in methodParameterInfos) {
                preparedMethodParameters[methodParameterInfo.Position] = PrepareObjectForRemoteAccess(methodParameterInfo,
                        methodParameters[methodParameterInfo.Position]);
            }
            return preparedMethodParameters;
        }

        public static object PrepareObjectForLocalAccess(ParameterInfo methodParameterInfo,
            object methodParameter) {

            if (methodParameter != null) {
                // Only the exact type or its direct base type is compared, so a class two levels
                // below MarshalByRefObject is returned unwrapped. An object of another domain is
                // wrapped where an interface is expected, since its transparent proxy may not
                // show its type.
                if (methodParameter.GetType().BaseType == typeof(MarshalByRefObject) ||
                    methodParameter.GetType() == typeof(MarshalByRefObject) ||
                    System.Runtime.Remoting.RemotingServices.IsTransparentProxy(methodParameter)
                    && methodParameterInfo.ParameterType.IsInterface) {

                    // The proxy type is built from the declared parameter type, not the object's
                    // own type, and the LocalProxy holds the original object.
                    Type dynamicProxyType = DynamicProxyFactoryMx.GetInstance().CreateDynamicProxy(methodParameterInfo.ParameterType);
                    LocalProxy proxy = new LocalProxy(methodParameter);
                    return Activator.CreateInstance(dynamicProxyType, new object[] { proxy });
                }
            }
            return methodParameter;
        }

        public static object[] PrepareObjectsForLocalAccess(ParameterInfo[] methodParameterInfos,
            object[] methodParameters) {

            // As on the remote side, the caller's array is left unchanged and unmatched positions
            // keep their values.
            object[] preparedMethodParameters = (object[])methodParameters.Clone();
            foreach (ParameterInfo methodParameterInfo in methodParameterInfos) {
                preparedMethodParameters[methodParameterInfo.Position] = PrepareObjectForLocalAccess(methodParameterInfo,
                        methodParameters[methodParameterInfo.Position]);
            }

            return preparedMethodParameters;
        }

        /// <summary>
        /// Scans all instance and static fields, public or not, without inherited attributes.
        /// Attribute types are compared exactly, so subclasses of InjectValue or InjectService are
        /// skipped, and a field carrying both markers yields two records.
        /// </summary>
        public static ServiceAttribute[] ExtractAttributeAnnotations(Type targetType) {

            List<ServiceAttribute> attributes = new List<ServiceAttribute>();

            FieldInfo[] fields = targetType.GetFields(GET_ALL_BINDING_FLAGS);
            object[] classAttributes;
            foreach (FieldInfo field in fields) {
                classAttributes = field.GetCustomAttributes(false);
                foreach (object classAttribute in classAttributes) {
                    if (classAttribute.GetType() == typeof(InjectValue)) {
                        // InjectValue records carry a literal value with isInjected false, while
                        // InjectService records below carry a service name with isInjected true
                        // and leave attributeValue unset.
                        InjectValue current = (InjectValue)classAttribute;
                        ServiceAttribute serviceAttribute = new ServiceAttribute();
                        serviceAttribute.attributeValue = current.Value;
                        serviceAttribute.isInjected = false;
                        serviceAttribute.isRequired = current.IsRequired;
                        serviceAttribute.attributeType = field.FieldType.FullName;
                        serviceAttribute.attributeName = field.Name;

                        attributes.Add(serviceAttribute);
                    } else if (classAttribute.GetType() == typeof(InjectService)) {
                        InjectService current = (InjectService)classAttribute;
                        ServiceAttribute serviceAttribute = new ServiceAttribute();
                        serviceAttribute.isInjected = true;
                        serviceAttribute.isRequired = current.IsRequired;
                        serviceAttribute.attributeType = field.FieldType.FullName;
                        serviceAttribute.attributeName = field.Name;
                        serviceAttribute.injectedServiceName = current.ServiceName;

                        attributes.Add(serviceAttribute);
                    }
                }
            }

            return attributes.ToArray();
        }

        /// <summary>
        /// Returns the first field whose name equals attributeName exactly, case included, or null
        /// when there is none.
        /// </summary>
        public static FieldInfo GetAttribute(Type targetType, string attributeName, Parameter[] parameters) {

            FieldInfo[] fields = targetType.GetFields(GET_ALL_BINDING_FLAGS);
            foreach (FieldInfo field in fields) {
                if (field.Name.Equals(attributeName)) {
                    return field;
                }
            }

            return null;
        }
        #endregion
    }
}
