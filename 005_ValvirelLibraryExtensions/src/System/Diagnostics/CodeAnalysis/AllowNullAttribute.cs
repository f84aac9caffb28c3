#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that null is allowed as an input despite a parameter not being annotated as nullable.</summary>
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property,
        Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class AllowNullAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public AllowNullAttribute()
        { }
    }
}
#endif
