/*
 * Describes a type as a tree: each signature records how it is held, its full name, flag metadata
 * and child signatures.
 */
using System;
using System.Collections.Generic;

namespace Valvirel.Library.Extensions.Interfaces
{
    /// <summary>
    /// Values are powers of two so they can be combined, e.g. Class | IsGeneric is 1 + 16 = 17.
    /// </summary>
    [Flags]
    public enum TypeMetadata
    {
        None = 0,

        Class = 1,
        Struct = 2,
        Enum = 4,
        Interface = 8,
        IsGeneric = 16, // Something like int? or List<int>
    }

    public enum TypeHeldAsType
    {
        None,
        Parent,
        Constructor,
        ConstructorParam,
        Field,
        Property,
        GenericParameter,
    }

    public interface ITypeSignature
    {
        TypeHeldAsType HeldAs { get; }

        string HeldAsName { get; }

        string FullTypeName { get; }
        
        TypeMetadata TypeMetadata { get; }
        
        IEnumerable<ITypeSignature> Children { get; }
    }
}
