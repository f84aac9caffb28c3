/*
 * Enum helpers that parse from text, read per-member attributes, and list, compare or clamp
 * values. The attribute readers find the member's field by its name. A combined flags value or an
 * undefined number has no such field, so those readers fall back to value.ToString(). GetDtoValue
 * supplies the strings that TryParseFromDtoValue matches against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Serilog;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Valvirel.Library.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Enum.TryParse also accepts numeric text, so "7" parses even when no member has that
        /// number; failure gives null.
        /// </summary>
        public static TEnum? TryParse<TEnum>(string value, bool ignoreCase = true) where TEnum : struct => 
            Enum.TryParse<TEnum>(value, ignoreCase, out var outValue) ? outValue : (TEnum?) null;
        
        /// <summary>
        /// Matching in this overload is case-sensitive; the static overload below lets the caller
        /// choose.
        /// </summary>
        public static TEnum TryParseWithDefault<TEnum>(this string value, TEnum defaultValue) where TEnum : struct => 
            Enum.TryParse<TEnum>(value, out var outValue) ? outValue : defaultValue;
        
        public static TEnum TryParseWithDefault<TEnum>(string value, bool ignoreCase, TEnum defaultValue) where TEnum : struct => 
            Enum.TryParse<TEnum>(value, ignoreCase, out var outValue) ? outValue : defaultValue;
        
        /// <summary>
        /// Scans every member in GetValues order, and the first whose DTO value equals dtoValue
        /// under the chosen comparison wins. Members without EnumDtoValueAttribute have a null DTO
        /// value and never match.
        /// </summary>
        public static TEnum? TryParseFromDtoValue<TEnum>(string dtoValue, bool ignoreCase = true) where TEnum : struct, Enum, IConvertible
        {
            var comparison = ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
            // Casting to TEnum? lets FirstOrDefault return null rather than the enum's zero value
            // when nothing matches.
            return GetValues<TEnum>().Cast<TEnum?>().FirstOrDefault(x => x.GetDtoValue()?.Equals(dtoValue, comparison) == true);
        }
        
        public static TEnum TryParseFromDtoValueWithDefault<TEnum>(string dtoValue, TEnum defaultValue, bool ignoreCase = true) where TEnum : struct, Enum, IConvertible =>
            TryParseFromDtoValue<TEnum>(dtoValue, ignoreCase).GetValueOrDefault(defaultValue);

        /// <summary>
        /// Lookup order is DisplayAttribute.Description, then EnumDescriptionAttribute, then the
        /// member name; value.ToString() is also the PerformWithDefault fallback.
        /// </summary>
        public static string GetDescription(this Enum value) => PerformSafe.PerformWithDefault(() =>
            {
                var field = value.GetType().GetRuntimeField(value.ToString());
                if (field == null)
                {
                    Log.Warning($"Could not get enum description attribute. Type - {value.GetType()}, value - {value.ToString()}");
                    return value.ToString();
                }

                var attrs = (DisplayAttribute[]) field.GetCustomAttributes(typeof(DisplayAttribute), false);
                if (attrs.Length > 0)
                {
                    // A DisplayAttribute without a Description therefore yields null instead of
                    // falling through.
                    return attrs[0].Description; // We don't care. If DisplayAttribute exists then take it.
                }

                var enumAttrs = (EnumDescriptionAttribute[]) field.GetCustomAttributes(typeof(EnumDescriptionAttribute), false);
                return enumAttrs.Length == 0 ? value.ToString() : enumAttrs[0].Description;
            }, value.ToString(), "Could not get enum description attribute", Serilog.Events.LogEventLevel.Error);

        /// <summary>
        /// Gives null for a member without EnumExtendedDescription, unlike GetDescription; only a
        /// missing field falls back to value.ToString().
        /// </summary>
        public static string GetExtendedDescription(this Enum value) => PerformSafe.PerformWithDefault(() =>
            {
                var field = value.GetType().GetRuntimeField(value.ToString());
                if (field == null)
                {
                    Log.Warning($"Could not get enum extended description attribute. Type - {value.GetType()}, value - {value.ToString()}");
                    return value.ToString();
                }

                var attrs = field.GetCustomAttributes(typeof(EnumExtendedDescription), false);
                return (attrs.FirstOrDefault() as EnumExtendedDescription)?.ExtendedDescription;
            }, value.ToString(), "Could not get enum description attribute", Serilog.Events.LogEventLevel.Error);

        /// <summary>
        /// Also null for a declared member that lacks EnumDtoValueAttribute.
        /// </summary>
        public static string GetDtoValue(this Enum value) => PerformSafe.PerformWithDefault(() =>
        {
            var field = value.GetType().GetRuntimeField(value.ToString());
            if (field == null)
            {
                Log.Warning($"Could not get enum DTo Value attribute. Type - {value.GetType()}, value - {value.ToString()}");
                return value.ToString();
            }

            return (field.GetCustomAttributes(typeof(EnumDtoValueAttribute), false).FirstOrDefault() as EnumDtoValueAttribute)?.Value;
        }, value.ToString(), "Could not get enum DTO Value attribute", Serilog.Events.LogEventLevel.Error);

        /// <summary>
        /// Falls back from the XmlEnumAttribute name to the field name, then to value.ToString()
        /// when there is no field.
        /// </summary>
        public static string GetXmlEnumAttribute(this Enum value)
        {
            var field = value.GetType().GetRuntimeField(value.ToString());
            string attributeFromEnum = (field?.GetCustomAttributes(typeof(XmlEnumAttribute), false).FirstOrDefault() as XmlEnumAttribute)?.Name;
            return attributeFromEnum ?? field?.Name ?? value.ToString();
        }

        /// <summary>
        /// Gives null when the value has no declared member or that member lacks a T attribute.
        /// </summary>
        public static T GetEnumAttributeOfType<T>(this Enum @enum) where T : Attribute => (T)@enum.GetType().GetRuntimeField(@enum.ToString())?.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        
        /// <summary>
        /// Converts by member name, not by number: Color.Red becomes OtherColor.Red whatever their
        /// numbers, and Enum.Parse throws if T has no such name.
        /// </summary>
        public static T CastEnumDirect<T>(this Enum type) where T : struct, IConvertible => (T) Enum.Parse(typeof(T), type.ToString()); // Really not a super fan of this, would be far better to directly cast but that's not supported by C#. So have an extension to semantically define what it means.
        
        /// <summary>
        /// Case-insensitive, non-throwing form; a null type yields a null string, which TryParse
        /// rejects, so the result is null.
        /// </summary>
        public static T? TryCastEnumDirect<T>(this Enum type) where T : struct, IConvertible => Enum.TryParse<T>(type?.ToString(), ignoreCase: true, out var value) ? value : (T?) null;

        /// <summary>
        /// The constraint allows any IConvertible struct, so a non-enum T makes Enum.GetValues
        /// throw at run time.
        /// </summary>
        public static IEnumerable<T> GetValues<T>() where T : struct, IConvertible => Enum.GetValues(typeof(T)).Cast<T>();
        /// <summary>
        /// Except uses set semantics, so two members that alias the same number appear once in the
        /// result.
        /// </summary>
        public static IEnumerable<T> GetValuesExcluding<T>(params T[] exclusions) where T : struct, IConvertible => GetValues<T>().Except(exclusions);
        public static IEnumerable<T> GetValuesExcluding<T>(IEnumerable<T> exclusions) where T : struct, IConvertible => GetValues<T>().Except(exclusions);

        /// <summary>
        /// Requires a declared member; for other values GetField returns null and the chained call
        /// throws.
        /// </summary>
        public static bool IsObsolete(this Enum value) =>
            ((ObsoleteAttribute[]) value
                .GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(ObsoleteAttribute), false))
            .Any();
        
        public static bool IsOneOf<T>(this T value, params T[] options) where T : struct, Enum => 
            options.Any(x => x.Equals(value));

        /// <summary>
        /// Clamping through IComparable: 3.WithFloorOf(5) gives 5, 7.WithCeilingOf(5) gives 5, and
        /// a value already in range is returned unchanged.
        /// </summary>
        public static T WithFloorOf<T>(this T inst, T floor) where T : struct, IConvertible, IComparable => inst.CompareTo(floor) >= 0 ? inst : floor;
        public static T WithCeilingOf<T>(this T inst, T ceiling) where T : struct, IConvertible, IComparable => inst.CompareTo(ceiling) <= 0 ? inst : ceiling;
    }
}
