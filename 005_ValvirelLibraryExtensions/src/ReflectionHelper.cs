using System;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Valvirel.Library.Extensions
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Only selectors that read a single property are supported. A UnaryExpression body comes
        /// from boxing a value-type property to object, for example x =&gt; x.Id where Id is an
        /// int.
        /// </summary>
        public static Tuple<string, object> GetPropertyNameAndValue<T>(T inst, Expression<Func<T, object>> expression)
        {
            BindingFlags bindingFlags = BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public;
            var type =  typeof(T);
            PropertyInfo propInfo;
            if (expression.Body is UnaryExpression uEx)
            {
                // Any other body returns null. A member expression that reads a field throws an
                // InvalidCastException here.
                var operand =  (MemberExpression)uEx.Operand;
                propInfo = (PropertyInfo)operand.Member;
            }else if (expression.Body is MemberExpression mEx)
            {
                propInfo = (PropertyInfo)mEx.Member;
            }
            else
            {
                return null;
            }
            var strPropName = propInfo.Name;
            // The property is looked up again on T and not on the runtime type. With a null
            // instance the name is still returned, paired with a null value.
            var value = inst == null ? null : type.GetProperty(strPropName, bindingFlags).GetValue(inst);
            return Tuple.Create(strPropName, value);
        }
        /// <summary>
        /// Uses reflection to get all public constant fields,
        /// that are of a specified type, from a given type. The
        /// public constant field's raw constant value is retrieved.
        /// </summary>
        public static ImmutableArray<(string, T)> GetPublicConstFieldsOfType<T>(this Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                // ReSharper disable once AssignNullToNotNullAttribute
                .Select(x => 
                    (x.GetRawConstantValue() is T val) 
                    ? ((x.Name, val) as (string, T)?) : null)
                .FilterNotNullImmutableArray();

        /// <summary>
        /// Uses reflection to get all public static properties 
        /// that are of a specified type, from a given type, including
        /// class hierarchy. Returns a tuple array of the property name
        /// and value of the field on this type. Typically the return type parameter
        /// will be specified and inferred from the generic parameter T.
        /// This is vital if T's type is a nullable type, because
        /// otherwise they may not be inferred correctly as the nullable type.
        /// </summary>
        /// <typeparam name="T">The type of the field for search</typeparam>
        /// <param name="type">The type to search within</param>
        public static ImmutableArray<(string, T)> GetAllStaticPublicPropertiesOfType<T>(this Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(fi => fi.PropertyType == typeof(T))
                .Select(x => (x.Name, (T)x.GetValue(null) ))
                .ToImmutableArray();
        /// <summary>
        /// Uses reflection to get all public static fields 
        /// that are of a specified type, from a given type, including
        /// class hierarchy. Returns a tuple array of the property name
        /// and value of the field on this type. Typically the return type parameter
        /// will be specified and inferred from the generic parameter T.
        /// This is vital if T's type is a nullable type, because
        /// otherwise they may not be inferred correctly as the nullable type.
        /// </summary>
        /// <typeparam name="T">The type of the field for search</typeparam>
        /// <param name="type">The type to search within</param>
        public static ImmutableArray<(string, T)> GetAllStaticPublicFieldsOfType<T>(this Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(fi => fi.FieldType == typeof(T))
                .Select(x => (x.Name, (T)x.GetValue(null)))
                .ToImmutableArray();

        /// <summary>
        /// Gets all public properties and fields of <typeparam name="T">T</typeparam> paired with their current value at run-time
        /// </summary>
        /// <param name="inst">the instance to reflect</param>
        /// <typeparam name="T">Any type</typeparam>
        /// <returns>All public properties and fields of <typeparam name="T">T</typeparam> paired with their current value at run-time. Or an empty array if <param name="inst">inst</param> was null</returns>
        public static ImmutableArray<(string, Type, object)> GetAllPublicPropertiesAndFields<T>(T inst) =>
            (inst is null) 
                ? ImmutableArray<(string, Type, object)>.Empty
                : GetAllPublicPropertiesAndFields(inst.GetType(), inst);

        /// <summary>
        /// The instance is read through the members of type. If type is not the instance's own type
        /// or one of its base types, GetValue throws.
        /// </summary>
        public static ImmutableArray<(string, Type, object)> GetAllPublicPropertiesAndFields<T>(this Type type, T inst)
        {
            var propertyTuples = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => (x.Name, x.PropertyType, x.GetValue(inst)));
            var fieldTuples = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => (x.Name, x.FieldType, x.GetValue(inst)));
            // Properties come first, then fields. A property with index parameters makes GetValue
            // throw.
            return propertyTuples.Concat(fieldTuples).ToImmutableArray();
        }

        /// <summary>
        /// Gets all non-abstract classes inheriting from <param name="type">type</param>, from the assembly in which it is defined.
        /// </summary>
        /// <param name="type">The type to search within</param>
        public static ImmutableArray<Type> GetAllInheritingTypes(this Type type) =>
            type.Assembly.GetTypes()
                .Where(x=>x.IsClass && !x.IsAbstract && x.IsSubclassOf(type))
                .ToImmutableArray();

        /// <summary>
        /// Gets all public properties
        /// </summary>
        /// <returns>Name and type</returns>
        public static ImmutableArray<(string, Type)> GetAllPublicProperties(this Type type)
        {
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return props.Select(x => (x.Name, x.PropertyType)).ToImmutableArray();
        }
        /// <summary>
        /// Gets all public properties and fields
        /// </summary>
        /// <returns>Member and type</returns>
        public static ImmutableArray<(MemberInfo, Type)> GetAllPublicPropertiesAndFields(this Type type)
        {
            var propertyTuples = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => (((MemberInfo) x), x.PropertyType));
            var fieldTuples = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => (((MemberInfo) x), x.FieldType));
            return propertyTuples.Concat(fieldTuples).ToImmutableArray();
        }
    }
}
