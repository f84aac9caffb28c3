using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Bank and public holidays of each region (sources in Region.cs), 2025 to 2027, with
    /// substitute days where the holiday falls on a weekend. Later years are added here as they
    /// are published.
    /// </summary>
    public static class BankHolidays
    {
        public static readonly IImmutableSet<DateTime> EnglandAndWalesHolidays = _Dates(
            "2025-01-01", "2025-04-18", "2025-04-21", "2025-05-05", "2025-05-26", "2025-08-25", "2025-12-25", "2025-12-26",
            "2026-01-01", "2026-04-03", "2026-04-06", "2026-05-04", "2026-05-25", "2026-08-31", "2026-12-25", "2026-12-28",
            "2027-01-01", "2027-03-26", "2027-03-29", "2027-05-03", "2027-05-31", "2027-08-30", "2027-12-27", "2027-12-28");

        // St Patrick's Day and the Battle of the Boyne.
        public static readonly IImmutableSet<DateTime> NorthernIrelandHolidays = EnglandAndWalesHolidays.Union(_Dates(
            "2025-03-17", "2025-07-14", "2026-03-17", "2026-07-13", "2027-03-17", "2027-07-12"));

        public static readonly IImmutableSet<DateTime> ScotlandHolidays = _Dates(
            "2025-01-01", "2025-01-02", "2025-04-18", "2025-05-05", "2025-05-26", "2025-08-04", "2025-12-01", "2025-12-25", "2025-12-26",
            "2026-01-01", "2026-01-02", "2026-04-03", "2026-05-04", "2026-05-25", "2026-08-03", "2026-11-30", "2026-12-25", "2026-12-28",
            "2027-01-01", "2027-01-04", "2027-03-26", "2027-05-03", "2027-05-31", "2027-08-02", "2027-11-30", "2027-12-27", "2027-12-28");

        // Liberation Day.
        public static readonly IImmutableSet<DateTime> JerseyHolidays = EnglandAndWalesHolidays.Union(_Dates(
            "2025-05-09", "2026-05-09", "2027-05-09"));

        public static readonly IImmutableSet<DateTime> GuernseyHolidays = EnglandAndWalesHolidays.Union(_Dates(
            "2025-05-09", "2026-05-09", "2027-05-09"));

        // Homecoming Day.
        public static readonly IImmutableSet<DateTime> AlderneyHolidays = EnglandAndWalesHolidays.Union(_Dates(
            "2025-12-15", "2026-12-15", "2027-12-15"));

        /// <summary>
        /// The first region the practice's national code belongs to; a code of no region gives a
        /// null region and null holidays.
        /// </summary>
        public static (string RegionShortCode, IImmutableSet<DateTime> Holidays) GetHolidaysByNationalCode(string nationalCode)
        {
            var region = Region.FindAllRegionsForNationalCode(nationalCode).FirstOrDefault();
            return (region?.ShortCode, region?.Holidays);
        }

        private static IImmutableSet<DateTime> _Dates(params string[] isoDates)
            => isoDates.Select(x => DateTime.ParseExact(x, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToImmutableHashSet();
    }
}
