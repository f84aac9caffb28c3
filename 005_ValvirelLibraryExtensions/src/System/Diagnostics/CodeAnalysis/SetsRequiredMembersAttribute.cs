#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Used to indicate to the compiler that a constructor sets all required members for that type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class SetsRequiredMembersAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetsRequiredMembersAttribute"/> class.
        /// </summary>
        public SetsRequiredMembersAttribute()
        {
        }
    }
}
#endif
