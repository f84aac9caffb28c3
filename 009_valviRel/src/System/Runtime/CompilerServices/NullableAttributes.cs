/*
 * Marker attribute holding one nullability flag byte per type position, usable on classes,
 * members, parameters, return values and generic parameters.
 */
namespace System.Runtime.CompilerServices 
{
    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Parameter
        | AttributeTargets.ReturnValue
        | AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single byte becomes a one-element flag array.
        /// </summary>
        public NullableAttribute(byte nullable) => NullableFlags = new[] { nullable };
        public NullableAttribute(byte[] nullable) => NullableFlags = nullable;
    }
}
