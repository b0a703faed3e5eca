/*
 * Argument guards that either return normally or throw: ArgumentNullException for null values, and
 * ArgumentException for failed conditions. The whitespace check is built from the null and boolean
 * checks.
 */
using System;
using System.Linq;

namespace Jaldeza.Common
{
    internal static class Is
    {
        [System.Diagnostics.DebuggerStepThrough]
        internal static T NotNull<T>(T value, string parameterName) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(parameterName);
            // Returning the value lets a caller check and assign in one expression.
            return value;
        }

        [System.Diagnostics.DebuggerStepThrough]
        internal static void NotNullOrWhiteSpace(string value, string parameterName)
        {
            NotNull(value, parameterName);
            // Trim drops surrounding whitespace, so "   " yields length 0 and throws, while " a "
            // passes.
            True(value.Trim().Length > 0, parameterName, Strings.EmptyOrWhiteSpaceOnlyStringNotAllowed);
        }

        internal static void AtLeastOneNotNull(params object[] parameters)
        {
            // Throws only when every argument is null. A call with no arguments also throws,
            // because All is true on an empty sequence.
            if (parameters.All(e => e == null))
                throw new ArgumentException(Strings.AllParametersAreNull);
        }

        [System.Diagnostics.DebuggerStepThrough]
        internal static void True(bool expression, string parameterName = null, string exceptionMessage = null)
        {
            if (!expression)
                throw new ArgumentException(exceptionMessage ?? Strings.InvalidArgument, parameterName);
        }
    }
}
