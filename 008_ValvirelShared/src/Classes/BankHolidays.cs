using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Bank holidays by region, 2025 to 2027, as the governments publish them (substitute days
    /// included). Crown dependencies take the England and Wales days plus their own day when it
    /// falls on a weekday.
    /// </summary>
    public static class BankHolidays
    {
        private static DateTime D(int year, int month, int day) => new DateTime(year, month, day);

        private static readonly DateTime[] _englandAndWales =
        {
            D(2025, 1, 1), D(2025, 4, 18), D(2025, 4, 21), D(2025, 5, 5), D(2025, 5, 26), D(2025, 8, 25), D(2025, 12, 25), D(2025, 12, 26),
            D(2026, 1, 1), D(2026, 4, 3), D(2026, 4, 6), D(2026, 5, 4), D(2026, 5, 25), D(2026, 8, 31), D(2026, 12, 25), D(2026, 12, 28),
            D(2027, 1, 1), D(2027, 3, 26), D(2027, 3, 29), D(2027, 5, 3), D(2027, 5, 31), D(2027, 8, 30), D(2027, 12, 27), D(2027, 12, 28),
        };

        public static IImmutableSet<DateTime> EnglandAndWalesHolidays { get; } = _englandAndWales.ToImmutableHashSet();

        public static IImmutableSet<DateTime> ScotlandHolidays { get; } = new[]
        {
            D(2025, 1, 1), D(2025, 1, 2), D(2025, 4, 18), D(2025, 5, 5), D(2025, 5, 26), D(2025, 8, 4), D(2025, 12, 1), D(2025, 12, 25), D(2025, 12, 26),
            D(2026, 1, 1), D(2026, 1, 2), D(2026, 4, 3), D(2026, 5, 4), D(2026, 5, 25), D(2026, 8, 3), D(2026, 11, 30), D(2026, 12, 25), D(2026, 12, 28),
            D(2027, 1, 1), D(2027, 1, 4), D(2027, 3, 26), D(2027, 5, 3), D(2027, 5, 31), D(2027, 8, 2), D(2027, 11, 30), D(2027, 12, 27), D(2027, 12, 28),
        }.ToImmutableHashSet();

        public static IImmutableSet<DateTime> NorthernIrelandHolidays { get; } = _englandAndWales.Concat(new[]
        {
            D(2025, 3, 17), D(2025, 7, 14), D(2026, 3, 17), D(2026, 7, 13), D(2027, 3, 17), D(2027, 7, 12),
        }).ToImmutableHashSet();

        // Liberation Day, 9 May.
        public static IImmutableSet<DateTime> JerseyHolidays { get; } = _englandAndWales.Concat(new[] { D(2025, 5, 9) }).ToImmutableHashSet();
        public static IImmutableSet<DateTime> GuernseyHolidays { get; } = JerseyHolidays;

        // Homecoming Day, 15 December.
        public static IImmutableSet<DateTime> AlderneyHolidays { get; } = _englandAndWales.Concat(new[]
        {
            D(2025, 12, 15), D(2026, 12, 15), D(2027, 12, 15),
        }).ToImmutableHashSet();

        /// <summary>
        /// The holidays of every region the national code belongs to; Holidays is null when it
        /// belongs to none.
        /// </summary>
        public static (string Regions, IImmutableSet<DateTime> Holidays) GetHolidaysByNationalCode(string nationalCode)
        {
            var regions = nationalCode == null ? Array.Empty<Region>() : Region.FindAllRegionsForNationalCode(nationalCode).ToArray();
            return regions.Length == 0
                ? (null, null)
                : (string.Join(",", regions.Select(x => x.ShortCode)), regions.SelectMany(x => x.Holidays).ToImmutableHashSet());
        }
    }
}
