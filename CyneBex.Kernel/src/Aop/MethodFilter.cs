using System;
using System.Text.RegularExpressions;

namespace CyneBex.Kernel.Aop
{
    /// <summary>
    /// Description: Matches the method name of an invocation against a pattern.
    /// </summary>
    internal class MethodFilter
    {
        public Regex MethodPatternMatcher;

        public MethodFilter(String methodPattern)
        {
            MethodPatternMatcher = new Regex(methodPattern);
        }
    }
}
