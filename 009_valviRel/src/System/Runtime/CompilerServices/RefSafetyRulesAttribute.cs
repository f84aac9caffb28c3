/*
 * Module-level attribute that stores the single integer passed to its constructor as Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int Version)
        {
            this.Version = Version;
        }
    }
}
