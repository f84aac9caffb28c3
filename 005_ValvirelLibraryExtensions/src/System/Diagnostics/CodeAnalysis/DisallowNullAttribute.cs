#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that null is disallowed as an input even if the corresponding type allows it.</summary>
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property,
        Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class DisallowNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public DisallowNullAttribute()
        { }
    }
}
#endif
