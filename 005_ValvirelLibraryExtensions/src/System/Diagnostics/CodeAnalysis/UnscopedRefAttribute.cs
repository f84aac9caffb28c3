#if !NETCOREAPP3_0 && !NETCOREAPP3_1
#pragma warning disable
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Indicates that a reference may escape its scope and is therefore not treated as scoped.</summary>
    /// <remarks>See https://github.com/dotnet/csharplang/blob/main/proposals/csharp-11.0/scoped-ref.md </remarks>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class UnscopedRefAttribute : Attribute
    {
        /// <summary>Initializes the attribute.</summary>
        public UnscopedRefAttribute()
        { }
    }
}
#endif
