using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Valvirel.Library.Extensions.Interfaces;

namespace Valvirel.Library.Extensions
{
	/// <summary>
	/// A simple reflection-based type signature generator.
	/// 
	/// This iterates over a type in order to generate a type signature.
	/// </summary>
	public static class ReflectionTypeSignatureGenerator
	{
		/// <summary>
		/// Display name given to the root node when the caller supplies none.
		/// </summary>
		private const	string _defaultTypeName = "Parent";


		/// <summary>
		/// Builds the Hierarchy of Interface Signatures for the given type
		/// 
		/// Note: The Type T need not be a class, interface, struct, etc", any "Type" automatically
		/// supported since getting the type off the runtime type allows the IL compiler to apply reflection
		/// internal to the type in question.
		/// 
		/// This signature builds a linked list rooted on type that defines all the diffferent elements of the
		/// type, this would include
		/// 
		///		Properties
		///		
		///		Fields
		///		
		///		Constructors
		///		
		///		Base-Types
		///		
		///		Interface Types
		///		
		///		Any Generic Parameters are resolved as individual items in the type graph
		///		
		/// Any Signature identifier is checked to make sure that we aren't endlessly recursing.
		/// </summary>
		public static ITypeSignature GetTypeSignature<T>(
			// Display Name for the initial type, this type will always have a Name/HeldAs as parent
			string name = _defaultTypeName
		) => _GetTypeSignature(typeof(T), name);

		/// <summary>
		/// Overload for types known only at run time; it builds the same graph as the generic form.
		/// </summary>
		public static ITypeSignature GetTypeSignature(
			Type            type,
			string 			name = _defaultTypeName)
		=> _GetTypeSignature(type, name);


		public static string RemoveVersionInfo(string text)
		{
			var			versionRemoved = Regex.Replace(text, ", Version=.*?,", ",");
			var			cultureRemoved = Regex.Replace(versionRemoved, ", Culture=.*?,", ",");
			var  		keyRemoved     = Regex.Replace(cultureRemoved, ", PublicKeyToken=.*?]", "]");

			return keyRemoved;
		}

		[DebuggerDisplay("{DebugDisplay}")]
		private class TypeSignature : ITypeSignature
		{
			private string DebugDisplay => $"{HeldAs}: {HeldAsName} ({FullTypeName})";

			public TypeSignature(
				TypeHeldAsType				heldAs,
				string						heldAsName,
				string						fullTypeName,
				TypeMetadata				typeMetadata,
				IEnumerable<ITypeSignature> children)
			{
				HeldAs							= heldAs;
				HeldAsName						= heldAsName;
				FullTypeName					= fullTypeName;
				TypeMetadata					= typeMetadata;
				// The list is kept by reference and filled after construction. This lets a cyclic
				// child point back at this node.
				Children						= children;
			}

			public TypeHeldAsType					HeldAs							{ get; }
			public string							HeldAsName						{ get; }
			public string							FullTypeName					{ get; }
			public TypeMetadata						TypeMetadata					{ get; }
			public IEnumerable<ITypeSignature>		Children						{ get; }
		}

		/// <summary>
		/// Nodes are keyed by type, role and member name. The same type held by two differently
		/// named members gives two nodes; only an exact repeat is shared.
		/// </summary>
		private static TypeSignature _GetTypeSignature(Type type, string name)
		{
			return _BuidSignatureRecurse(
				type,
				TypeHeldAsType.Parent,
				name, 
				// We keep track of what we've already graphed so we don't have an inifinite graph due to 
				// cyclic dependencies, i.e. SomeClass.SomeFieldOfClassType will iterate into itself
				new Dictionary<Tuple<Type, TypeHeldAsType, string>, TypeSignature>()
			);
		}

		private static TypeSignature _BuidSignatureRecurse(
			Type                                            type,
			TypeHeldAsType                                  heldAs,
			string                                          heldAsName,
			// Map of items that have already been graphed/iterated, this provides circular recursion protection
			// while iterating - i.e. SomeClass.SomeFieldOfClassType may itself contain a field to SomeClass (as
			// it may be a constructor), which it itself has a field of constructor type SomeClass (this would
			// cause an infinite loop), to avoid this we keep track of the items already graphed/iterated.
			Dictionary<Tuple<Type, TypeHeldAsType, string>, TypeSignature>  mapExisting)
		{
			var			mapKey							= Tuple.Create(type, heldAs, heldAsName);
			var			sigMaybeExisting				= mapExisting.TryGet(mapKey);
			// A node already in the map is returned as is, so a cycle becomes a reference back
			// into the graph instead of further recursion.
			if (sigMaybeExisting != null) return sigMaybeExisting;

			var			typeMetadata					= _GetTypeMetadata(type);

			var			children						= new List<ITypeSignature>();
			// The node starts with an empty child list. It is registered in the map before
			// recursing, so any descendant reaching the same key gets this node back.
			var			sigNew							= _CreateTypeSignature(
																heldAs,
																heldAsName,
																type.FullName,
																typeMetadata,
																children);

			// Ensure that we add this type signature to the graph-so-far to avoid a stackoverflow.
			mapExisting[mapKey]							= sigNew;

			// Add additional iterated types here.
			children.AddRange(_GetChildSignatures(type, mapExisting));

			return sigNew;
		}

		/// <summary>
		/// Children are ordered as generic arguments, then interface members, base-type members,
		/// constructors, fields and properties. Interfaces and the base type get no node of their
		/// own; their children are flattened into this type's list.
		/// </summary>
		private static ImmutableList<TypeSignature> _GetChildSignatures(
			Type									type,
			Dictionary<Tuple<Type, TypeHeldAsType, string>, TypeSignature>  mapExisting)
		{
			// Non-generic corelib types such as System.Int32 are dropped. Generic ones stay so
			// their own arguments are walked.
			var			listGenericTypeSignatures							= type
				.GenericTypeArguments
				.WhereNot(_IsBasicSystemType)
				.ToImmutableList(
					x =>
					{
						return _BuidSignatureRecurse(
							x,
							TypeHeldAsType.GenericParameter,
							"Generic Parameter",
							mapExisting);
					});

			// System types won't refer themselves to their own base-type etc, so let's make sure that we aren't
			// getting it one of them
			if (_IsSystemType(type)) return listGenericTypeSignatures;

			var			interfaceList										= type
				.GetInterfaces()
				.WhereNot(_IsBasicSystemType)
				.ToImmutableListMany(x =>
				{
					return _GetChildSignatures(x, mapExisting);
				});

			// BaseType is null for object and for interfaces. System.Object itself is filtered out
			// as a basic system type.
			var			baseTypeList										= new[] {type.BaseType}
				.WhereNotNull()
				.WhereNot(_IsBasicSystemType)
				.ToImmutableListMany(x =>
				{
					return _GetChildSignatures(x, mapExisting);
				});

			var			constructorTypeList									= _GetConstructorTypeSignatures(
				type,
				mapExisting);

			// Only public instance fields and properties are walked. Static and non-public members
			// never affect the signature.
			var			fieldList											= type
				.GetFields(BindingFlags.Public | BindingFlags.Instance)
				.ToImmutableList(x =>
					_BuidSignatureRecurse(
						x.FieldType,
						TypeHeldAsType.Field,
						x.Name,
						mapExisting
					));

			var			propList											= type
				.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.ToImmutableList(x =>
					_BuidSignatureRecurse(
						x.PropertyType,
						TypeHeldAsType.Property,
						x.Name,
						mapExisting
					));

			return listGenericTypeSignatures
				.AddRange(interfaceList)
				.AddRange(baseTypeList)
				.AddRange(constructorTypeList)
				.AddRange(fieldList)
				.AddRange(propList);
		}

		/// <summary>
		/// For example, System.String counts as basic, while System.Collections.Generic.List`1 does
		/// not. A List is still walked, but only through its generic arguments.
		/// </summary>
		private static bool _IsBasicSystemType(Type type)
		{
			return _IsSystemType(type) && !_GetTypeMetadata(type).HasFlag(TypeMetadata.IsGeneric);
		}
		/// <summary>
		/// Enums are value types, so an enum gets Struct | Enum. Interfaces get only Interface,
		/// plus IsGeneric where it applies.
		/// </summary>
		private static TypeMetadata _GetTypeMetadata(Type type)
		{
			// Create bit-wise flags for each type, and combine them.
			var			typeInfo									= type.GetTypeInfo();
			var			mdClass										= typeInfo.IsClass
				? TypeMetadata.Class
				: TypeMetadata.None;
			var			mdStruct									= typeInfo.IsValueType
				? TypeMetadata.Struct
				: TypeMetadata.None;
			var			mdEnum										= typeInfo.IsEnum
				? TypeMetadata.Enum
				: TypeMetadata.None;
			var			mdInterface									= typeInfo.IsInterface
				? TypeMetadata.Interface
				: TypeMetadata.None;
			var			mdIsGeneric									= typeInfo.IsGenericType
				? TypeMetadata.IsGeneric
				: TypeMetadata.None;

			return new[]{mdClass, mdStruct, mdEnum, mdInterface, mdIsGeneric}
				.Aggregate(TypeMetadata.None, (agg, x) => agg | x);
		}

		private static bool _IsSystemType(Type type)
		{
			var			typeInfo									= type.GetTypeInfo();
            // Both the "System." prefix and a corelib module are required. A System.* type from
            // another assembly, such as System.Collections.Immutable, is therefore walked in full.
            // A type with a null FullName is never a system type.
            var			isSystemType								= !string.IsNullOrEmpty(type.FullName)
                && type.FullName.StartsWith("System.")
                && 
                (
						typeInfo.Module?.Name == "mscorlib.dll"
					||	typeInfo.Module?.Name == "System.Private.CoreLib.dll"
				);

			return isSystemType;
		}
		/// <summary>
		/// Produces one Constructor node per public constructor. These nodes are never added to the
		/// map, so each call creates new ones.
		/// </summary>
		private static ImmutableArray<TypeSignature> _GetConstructorTypeSignatures(
			Type                                   type,
			Dictionary<Tuple<Type, TypeHeldAsType, string>, TypeSignature> mapExisting)
		{
			return type
				.GetConstructors()
				.Select(con =>
				{
					var			childSignatures								= con
						.GetParameters()
						.ToImmutableList(par =>
							_BuidSignatureRecurse(
									par.ParameterType,
									TypeHeldAsType.ConstructorParam,
									// Ensure that the name is constructed consistently, starting with the argument position
									$"{par.Position} {par.Name}",
									mapExisting
							));

					// Constructor nodes carry no metadata flags. Their name is the runtime
					// constructor name, ".ctor" for every instance constructor.
					var			typeMetadata								= TypeMetadata.None;
					var			typeTypeArgs								= typeMetadata;

					return _CreateTypeSignature(
						TypeHeldAsType.Constructor,
						con.Name,
						con.DeclaringType.FullName,
						typeTypeArgs,
						childSignatures);
				})
				.ToImmutableArray();
		}

		private static TypeSignature _CreateTypeSignature(
			TypeHeldAsType		heldAs,
			string				heldAsName,
			string				fullName,
			TypeMetadata		typeMetadata,
			IEnumerable<ITypeSignature>	children)
		{
			// Every non-null full name passes through RemoveVersionInfo, both for type nodes and for
			// constructor nodes.
			var			cleanType								= fullName == null ? null : RemoveVersionInfo(fullName);
			var			retVal = new TypeSignature(
				heldAs,
				heldAsName,
				cleanType,
				typeMetadata,
				children
			);

			return retVal;

		}
	}
}
