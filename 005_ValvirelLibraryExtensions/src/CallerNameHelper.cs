/*
 * Returns the calling member's name, which CallerMemberName fills in when no argument is passed.
 */
using System.Runtime.CompilerServices;

namespace Valvirel.Library.Extensions
{
    public static class CallerNameHelper
    {
        [System.Diagnostics.DebuggerStepThrough]
        public static string CallerName([CallerMemberName] string? callName = null)
        {
            return callName;
        }
    }
}
