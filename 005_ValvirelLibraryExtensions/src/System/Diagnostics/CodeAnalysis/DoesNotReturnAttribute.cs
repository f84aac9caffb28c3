#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that a method that will never return under any circumstance.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class DoesNotReturnAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public DoesNotReturnAttribute()
        { }
    }
}
#endif
