#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a parameter that requires a location to be passed by reference.</summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class RequiresLocationAttribute : Attribute
    {
        /// <summary>Initializes the <see cref="RequiresLocationAttribute"/> class.</summary>
        public RequiresLocationAttribute()
        { }
    }
}
#endif
