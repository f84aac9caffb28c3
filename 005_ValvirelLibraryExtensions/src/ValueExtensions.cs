/*
 * Small value helpers: wrapping structs as nullable, null-tolerant equality for IEquatable types,
 * and Min, Max, Trim and Abs written as extension calls for numbers, TimeSpan, DateTime and
 * DateTimeOffset. In each Min the argument acts as an upper bound and in each Max as a lower
 * bound, which is why Trim applies Min(upper) and then Max(lower). ConvertToReadableFormat turns a
 * byte count into short text with a binary unit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static class ValueExtensions
    {
        public static T? AsNullable<T>(this T item)
            where T : struct
        {
            return item;
        }

        public static async Task<T?> AsNullableAsync<T>(this Task<T> item)
            where T : struct
        {
            // A faulted task rethrows here when awaited.
            return (await item).AsNullable();
        }

        public static T? TryCastStruct<T>(this object item)
            where T : struct
        {
            // Unboxes only when item holds exactly a T, so a boxed int requested as long gives
            // null rather than a converted value; a null item also gives null.
            if (item is T value)
            {
                return value;
            }

            return null;
        }

        public static bool NotEqualsSafe<T>(this T item1, T item2)
            where T : IEquatable<T>
        {
            return !item1.EqualsSafe(item2);
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise IEquatable&lt;T&gt;.Equals decides.
        /// For value types both null checks are simply false.
        /// </summary>
        public static bool EqualsSafe<T>(this T item1, T item2)
            where T : IEquatable<T>
        {
            if (item1 is null)
            {
                return item2 is null;
            }

            return item2 is object && item1.Equals(item2);
        }

        public static T AsSafeEquals<T>(this T item)
            where T : IEquatable<T>
        {
            return item;
        }

        public static int GetHashCodeSafe<T>(this T item)
            where T : class, IEquatable<T>
        {
            // Null gives 0, so two nulls, which EqualsSafe counts as equal, share a hash code.
            return item is null ? 0 : item.GetHashCode();
        }

        public static int Abs(this int val)
        {
            if (val < 0)
            {
                return -val;
            }

            return val;
        }

        public static long Abs(this long val)
        {
            if (val < 0)
            {
                return -val;
            }

            return val;
        }

        public static int Min(this int val, int min)
        {
            return Math.Min(val, min);
        }

        public static int Max(this int val, int max)
        {
            return Math.Max(val, max);
        }

        /// <summary>
        /// When upper is below lower, the bounds are ignored and val comes back unchanged;
        /// otherwise Trim(15, 0, 10) gives 10 and Trim(-3, 0, 10) gives 0.
        /// </summary>
        public static int Trim(this int val, int lower, int upper)
        {
            if (upper < lower)
            {
                return val;
            }

            return val.Min(upper)
                      .Max(lower);
        }

        public static double Abs(this double val)
        {
            return Math.Abs(val);
        }

        public static double Min(this double val, double min)
        {
            return Math.Min(val, min);
        }

        public static double Max(this double val, double max)
        {
            return Math.Max(val, max);
        }

        public static long Min(this long val, long min)
        {
            return Math.Min(val, min);
        }

        public static long Max(this long val, long max)
        {
            return Math.Max(val, max);
        }

        public static TimeSpan Min(this TimeSpan val, TimeSpan min)
        {
            return val > min ? min : val;
        }

        public static TimeSpan Max(this TimeSpan val, TimeSpan max)
        {
            return val < max ? max : val;
        }

        public static double Trim(this double val, double lower, double upper)
        {
            if (upper < lower)
            {
                return val;
            }

            // A NaN val stays NaN, since Math.Min and Math.Max return NaN when either argument is
            // NaN.
            return val.Min(upper)
                      .Max(lower);
        }

        /// <summary>Returns whether the double is not a number representation (NaN)</summary>
        public static bool IsNaN(this double val)
        {
            return double.IsNaN(val);
        }

        /// <summary>Returns whether the double? is not null and has a value that is not a number representation (NaN)</summary>
        public static bool IsNaN(this double? val)
        {
            return val.HasValue && double.IsNaN(val.Value);
        }

        public static DateTime Min(this DateTime val, DateTime min)
        {
            return val <= min ? val : min;
        }

        public static DateTime Max(this DateTime val, DateTime max)
        {
            return val >= max ? val : max;
        }

        public static DateTimeOffset Min(this DateTimeOffset val, DateTimeOffset min)
        {
            // Ties return val, which for DateTimeOffset keeps val's offset when two equal instants
            // carry different offsets.
            return val <= min ? val : min;
        }

        public static DateTimeOffset Max(this DateTimeOffset val, DateTimeOffset max)
        {
            return val >= max ? val : max;
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024 and a larger unit is left, then prints
        /// up to two decimals in the current culture: 1536 gives "1.5 KB" and 1048576 gives "1 MB".
        /// Sizes past the TB range stay in TB, and negative sizes stay in B.
        /// </summary>
        public static string ConvertToReadableFormat(this long size)
        {
            decimal value = size;
            var units = new[] { "B", "KB", "MB", "GB", "TB" };
            var unitIndex = 0;
            while (value >= 1024 && unitIndex < units.Length - 1)
            {
                value /= 1024;
                unitIndex++;
            }

            return string.Format("{0:0.##} {1}", value, units[unitIndex]);
        }
    }
}
