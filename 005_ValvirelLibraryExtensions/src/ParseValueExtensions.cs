/*
 * Parsing helpers that turn strings and single chars into nullable values, giving null, false or a
 * caller-supplied default instead of throwing. Each type comes as a pair: the nullable form does
 * the TryParse, and the defaultValue overload applies ?? to it. Dates use exact formats with the
 * invariant culture, while the number, bool and DateTimeOffset parsers call the framework TryParse
 * without a culture and so follow the current culture. The array helpers build on the single-value
 * ones and report success through a bool with an out result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using Serilog;

namespace Valvirel.Library.Extensions
{
	public static class ParseValueExtensions
	{
		private const string _ukDateFormat = "dd/MM/yyyy";
		private const string _ukDateTimeFormat = "dd/MM/yyyy HH:mm:ss";
		private const string _isoExtendedDateFormat = "yyyy-MM-dd";
		private const string _ukTimeFormat = "HH:mm:ss";

		public static string ToUKDate(this DateTime date)
		{
			return date.ToString(_ukDateFormat, CultureInfo.InvariantCulture);
		}

		public static string ToUKDateTime(this DateTime date)
		{
			return date.ToString(_ukDateTimeFormat, CultureInfo.InvariantCulture);
		}

		public static DateTime TryParseUKDate(this string text, DateTime defaultValue)
		{
			return text.TryParseUKDate() ?? defaultValue;
		}

		public static DateTime? TryParseUKDate(this string text)
		{
			return text.TryParseDateTime(_ukDateFormat);
		}

		public static DateTime? TryParseUKDateTime(this string text)
		{
			return text.TryParseDateTime(_ukDateTimeFormat);
		}

		public static DateTime? TryParseUKDateOptionalTime(this string text)
		{
			// The longer date-time format is tried first; because parsing is exact, a date-only
			// string fails it and falls through to the date-only format.
			return text.TryParseUKDateTime() ?? text.TryParseUKDate();
		}

		public static DateTime? TryParseISOExtendedDate(this string text)
		{
			return text.TryParseDateTime(_isoExtendedDateFormat);
		}

		public static TimeSpan? TryParseUKTime(this string text)
		{
			// Parsing only a time yields a DateTime whose date part the framework fills in; only
			// TimeOfDay is kept, so "14:30:05" becomes 14 h 30 min 5 s.
			var dateTime = text.TryParseDateTime(_ukTimeFormat);
			if (dateTime == null)
			{
				return null;
			}
			return dateTime.Value.TimeOfDay;
		}

		public static DateTime? TryParseDateTime(this string text, string format)
		{
			if (DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Same exact parse as TryParseDateTime, but a failure on non-empty text is logged with the
		/// caller's member name, which the compiler supplies through CallerMemberName unless passed
		/// explicitly; null or empty text fails quietly.
		/// </summary>
		public static DateTime? TryParseDateTimeLog(this string text, string format, [CallerMemberName] string context = null)
		{
			var result = DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value);
			if (!result && !text.IsNullOrEmpty())
			{
				Log.Error("Could not parse datetime {text} from context {context}", text, context);
			}
			if (!result)
			{
				return null;
			}
			return value;
		}

		public static double TryParseDouble(this string text, double defaultValue)
		{
			return text.TryParseDouble() ?? defaultValue;
		}

		public static double? TryParseDouble(this string text)
		{
			if (double.TryParse(text, out var value))
			{
				return value;
			}
			return null;
		}

		public static bool TryParseBool(this string text, bool defaultValue)
		{
			return text.TryParseBool() ?? defaultValue;
		}

		public static bool? TryParseBool(this string text)
		{
			if (bool.TryParse(text, out var value))
			{
				return value;
			}
			return null;
		}

		public static int TryParseInt(this string text, int defaultValue)
		{
			return text.TryParseInt() ?? defaultValue;
		}

		public static int? TryParseInt(this string text)
		{
			if (int.TryParse(text, out var value))
			{
				return value;
			}
			return null;
		}

		public static bool TryParseInts(this ImmutableArray<string>? strings, out ImmutableArray<int> result)
		{
			// result stays default, an uninitialized array, on every false return because it is
			// only assigned after all strings parse; one bad entry rejects the whole array, and an
			// empty array succeeds with an empty result.
			result = default(ImmutableArray<int>);
			if (!strings.HasValue)
			{
				return false;
			}
			var list = new List<int>();
			foreach (var str in strings.Value)
			{
				if (int.TryParse(str, out var result2))
				{
					list.Add(result2);
				}
				else
				{
					return false;
				}
			}
			result = list.ToImmutableArray();
			return true;
		}

		public static bool TryParseNullableInt(this string text, out int? result)
		{
			// Null text counts as success with a null result; a non-null string must parse, so
			// "42" gives true and 42, while "" or "abc" give false.
			result = null;
			if (text == null)
			{
				return true;
			}
			if (text.TryParseInt() is { } tryParseInt)
			{
				result = tryParseInt;
				return true;
			}
			return false;
		}

		public static bool TryParseIntsAsNullable(this ImmutableArray<string>? strings, out ImmutableArray<int>? result)
		{
			// Unlike TryParseInts, a missing array is success with a null result; only an
			// unparsable entry returns false.
			if (!strings.HasValue)
			{
				result = null;
				return true;
			}
			if (strings.TryParseInts(out var result2))
			{
				result = result2;
				return true;
			}
			result = null;
			return false;
		}

		public static int TryParseInt(this char chr, int defaultValue)
		{
			return chr.TryParseInt() ?? defaultValue;
		}

		public static int? TryParseInt(this char chr)
		{
			if (int.TryParse(chr.ToString(), out var value))
			{
				return value;
			}
			return null;
		}

		public static long TryParseLong(this string text, long defaultValue)
		{
			return text.TryParseLong() ?? defaultValue;
		}

		public static long? TryParseLong(this string text)
		{
			if (long.TryParse(text, out var value))
			{
				return value;
			}
			return null;
		}

		public static Guid TryParseGuid(this string text, Guid defaultValue)
		{
			return text.TryParseGuid() ?? defaultValue;
		}

		public static Guid? TryParseGuid(this string text)
		{
			if (Guid.TryParse(text, out var result))
			{
				return result;
			}
			return null;
		}

		public static Version TryParseVersion(this string text)
		{
			if (Version.TryParse(text, out var result))
			{
				return result;
			}
			return null;
		}

		public static DateTimeOffset? TryParseDateTimeOffset(this string text)
		{
			if (DateTimeOffset.TryParse(text, out var result))
			{
				return result;
			}
			return null;
		}

		public static Uri TryParseUri(this string text)
		{
			// Only absolute URIs are accepted; a relative path gives null.
			if (!Uri.TryCreate(text, UriKind.Absolute, out var result))
			{
				return null;
			}
			return result;
		}
	}
}
