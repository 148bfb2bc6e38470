/*
 * Keeps a registry of named interceptors and runs them as a veto chain over method invocations.
 * Create checks the name's form, rejects duplicates and registers a new instance, and Destroy
 * unregisters and disposes it. CreateInterceptor and DestroyInterceptor act on an instance that is
 * already registered, and do nothing for an unknown name. CallInterceptor walks the registered
 * interceptors, skips those whose filters do not fit the invocation, and stops at the first one
 * that refuses it.
 */
using System;
using System.Text.RegularExpressions;
using CyneBex.Kernel.Logging;
using CyneBex.Resources;

namespace CyneBex.Kernel.Aop
{
    internal class InterceptorManagerMx : IRegistryMx<InterceptorMx, InterceptorManagerMx>,
        IManagerMx<InterceptorMx>, IInterceptorHook
    {
        /// <summary>
        /// Interceptor names use the same form as service names, so 'app:audit=Trace' passes while
        /// 'audit' or 'app:audit' fails.
        /// </summary>
        private Regex m_InterceptorNamePattern =
                new Regex(CommonStrings.REGEX_SERVICE_NAME);

        public void CreateInterceptor(String interceptorName)
        {
            InterceptorMx interceptor = GetObject(interceptorName);
            if (interceptor != null)
                interceptor.CreateInterceptor();
        }

        public void DestroyInterceptor(String interceptorName)
        {
            InterceptorMx interceptor = GetObject(interceptorName);
            if (interceptor != null)
                interceptor.DestroyInterceptor();
        }

        public InterceptorMx Create(String name)
        {
            if (!this.m_InterceptorNamePattern.IsMatch(name))
                throw new Exception(
                    "No valid interceptor name provided. Expected '<domain>:<interceptor-class>=<interceptor-name>' got '"
                    + name + "'.");

            // This check runs after the pattern check, so a malformed name reports the format
            // error rather than the duplicate error.
            if (GetObject(name) != null)
                throw new Exception(
                    "There is already a interceptor registered with the name '"
                    + name + "'.");

            Logger.Log("Creating CyneBex interceptor instance '{0}'.",
                new Object[] { name }, ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY);
            InterceptorMx interceptor = new InterceptorMx();
            this.Register(name, interceptor);

            return interceptor;
        }

        public void Destroy(String name)
        {
            // The log line is written before the lookup, so an unknown name still leaves a log
            // entry but changes nothing else.
            Logger.Log("Destroying CyneBex interceptor instance '{0}'.",
                new Object[] { name }, ELogLevel.INFO, CommonStrings.DEFAULT_LOG_CATEGORY);
            InterceptorMx interceptor = GetObject(name);
            if (interceptor != null)
            {
                this.Unregister(name);
                interceptor.Dispose();
            }
        }

        public Boolean CallInterceptor(Invocation invocation)
        {
            // Starts true, so an empty registry, or one where no interceptor's filters fit, lets
            // the invocation go on.
            Boolean proceed = true;

            Boolean proceededInterceptor = false;

            foreach (InterceptorMx interceptor in GetAllObjects())
            {
                // The flag is reset for each interceptor and only the filter loops below clear it,
                // so one interceptor's mismatch never carries over to the next.
                proceededInterceptor = true;

                // Class filter
                foreach (ClassFilter classFilter in interceptor.GetClassFilters())
                {
                    // Every class filter must accept the class name. With two filters, a rejection
                    // by either one skips this interceptor, and an interceptor with no class
                    // filters fits every class.
                    if (!classFilter.ClassPatternMatcher.IsMatch(invocation.className))
                    {
                        proceededInterceptor = false;
                        break;
                    }
                }

                // Method filter
                if (proceededInterceptor)
                {
                    foreach (MethodFilter methodFilter in interceptor.GetMethodFilters())
                    {
                        // Method filters are checked only once all class filters pass, and all of
                        // them must likewise accept the method name.
                        if (!methodFilter.MethodPatternMatcher.IsMatch(invocation.methodName))
                        {
                            proceededInterceptor = false;
                            break;
                        }
                    }

                    // Call interceptor
                    if (proceededInterceptor)
                    {
                        // A false result vetoes the invocation. It is logged as a warning and the
                        // loop breaks, so interceptors later in the registry are not called.
                        if (!interceptor.CallInterceptor(invocation))
                        {
                            Logger.Log("Interceptor '{0}' rejected further invocation [class: {1}, method: {2}]",
                                new Object[] { interceptor.GetInterceptorName(),
                                invocation.className, invocation.methodName },
                                ELogLevel.WARN, CommonStrings.DEFAULT_LOG_CATEGORY);

                            proceed = false;
                            break;
                        }
                    }
                }
            }

            return proceed;
        }
    }
}
