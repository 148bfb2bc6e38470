using System;
using System.Text.RegularExpressions;

namespace CyneBex.Kernel.Aop
{
    /// <summary>
    /// Description: Matches the class name of an invocation against a pattern.
    /// </summary>
    internal class ClassFilter
    {
        public Regex ClassPatternMatcher;

        public ClassFilter(String classPattern)
        {
            ClassPatternMatcher = new Regex(classPattern);
        }
    }
}
