/*
 * Converts a loosely typed value into a nullable bool, int, double, Guid, DateTime or enum. A
 * value already boxed as the target type is returned as is, and a string goes to the matching
 * string parser in ParseValueExtensions. Anything else, including null, yields null.
 */
using System;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
	public static class ParseObject
	{
		public static bool? TryParseBool(object value)
		{
			bool? flag = value as bool?;
			if (!flag.HasValue)
			{
				if (!(value is string valueAsString))
				{
					return null;
				}
				return valueAsString.TryParseBool();
			}
			return flag;
		}

		public static int? TryParseInt(object value)
		{
			int? num = value as int?;
			if (!num.HasValue)
			{
				if (!(value is string valueAsString))
				{
					return null;
				}
				return valueAsString.TryParseInt();
			}
			return num;
		}

		public static double? TryParseDouble(object value)
		{
			// The as-cast only unboxes an exact double, so a boxed int 5 gives null here and, not
			// being a string, returns null rather than 5.0.
			double? num = value as double?;
			if (!num.HasValue)
			{
				if (!(value is string valueAsString))
				{
					return null;
				}
				return valueAsString.TryParseDouble();
			}
			return num;
		}

		public static Guid? TryParseGuid(object value)
		{
			Guid? guid = value as Guid?;
			if (!guid.HasValue)
			{
				if (!(value is string valueAsString))
				{
					return null;
				}
				return valueAsString.TryParseGuid();
			}
			return guid;
		}

		public static DateTime? TryParseDateTime(object value, string format)
		{
			DateTime? dateTime = value as DateTime?;
			if (!dateTime.HasValue)
			{
				if (!(value is string valueAsString))
				{
					return null;
				}
				return valueAsString.TryParseDateTime(format);
			}
			return dateTime;
		}

		/// <summary>
		/// A string is parsed case-insensitively by Enum.TryParse, and a boxed int must be a value
		/// defined in T. Each failure is raised as an exception inside PerformSafe.Perform, which
		/// also receives a message and the Error level; values of any other type return null
		/// without calling it.
		/// </summary>
		public static T? TryParseEnum<T>(object value) where T : struct, IConvertible
		{
			if (value is string valueAsString)
			{
				return PerformSafe.Perform<T>(() =>
				{
					if (Enum.TryParse<T>(valueAsString, ignoreCase: true, out var result))
					{
						return result;
					}
					throw new Exception("Could not parse enum value for " + typeof(T));
				}, $"Could not parse {typeof(T)}", LogEventLevel.Error);
			}
			if (value is int integerValue)
			{
				return PerformSafe.Perform<T>(() =>
				{
					if (Enum.IsDefined(typeof(T), integerValue))
					{
						return (T)Enum.ToObject(typeof(T), integerValue);
					}
					throw new Exception("Could not parse enum integer value for " + typeof(T));
				}, $"Could not parse {typeof(T)}", LogEventLevel.Error);
			}
			return null;
		}
	}
}
