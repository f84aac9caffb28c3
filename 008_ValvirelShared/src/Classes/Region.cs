/*
 * Groups national codes into regions, each pairing a short code with a set of holiday dates and a
 * predicate from NationalCodeRegionHelper that recognises the region's codes.
 * FindAllRegionsForNationalCode runs each region's predicate against a code and returns the
 * regions that match.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.Shared.Classes
{
    public class Region
    {
        /// <summary>
        /// Regions are tested in _all's order; for the shapes these predicates accept, a
        /// six-character code matches at most one region, so the result has zero or one entries,
        /// and a code of any other length matches none. A null code throws from the predicates'
        /// Length check.
        /// </summary>
        public static IReadOnlyList<Region> FindAllRegionsForNationalCode(string code)
        {
            return
                _all
                    .Where(region => region._MatchesNationalCode(code))
                    .ToImmutableArray();
        }

        // https://www.gov.uk/bank-holidays
        private static readonly Region _englandAndWales = new Region("E&W", BankHolidays.EnglandAndWalesHolidays, NationalCodeRegionHelper.IsEnglandAndWales);
        private static readonly Region _northernIreland = new Region("NI", BankHolidays.NorthernIrelandHolidays, NationalCodeRegionHelper.IsNorthernIreland);
        private static readonly Region _scotland = new Region("Scot", BankHolidays.ScotlandHolidays, NationalCodeRegionHelper.IsScotland);

        // Crown Dependencies
        // https://www.gov.je/Industry/WorkingInJersey/TimeOffWork/Pages/BankHolidays.aspx
        // https://www.gov.gg/directory-record/1000248/guernsey-public-and-bank-holidays
        // https://www.gov.im/categories/employment-and-redundancy/working-hours,-holidays,-leave-and-pay/public-and-bank-holidays-in-the-isle-of-man/
        // (not supporting Isle of Man as it has national codes as normal S or E ones)
        private static readonly Region _alderney = new Region("Ald", BankHolidays.AlderneyHolidays, NationalCodeRegionHelper.IsAlderney);
        private static readonly Region _guernsey = new Region("Gue", BankHolidays.GuernseyHolidays, NationalCodeRegionHelper.IsGuernsey);
        private static readonly Region _jersey = new Region("Jer", BankHolidays.JerseyHolidays, NationalCodeRegionHelper.IsJersey);

        /// <summary>
        /// Static field initialisers run in textual order, so _all is declared after the six
        /// regions it lists; declared above them it would capture nulls.
        /// </summary>
        private static readonly IReadOnlyList<Region> _all =
            ImmutableArray
                .Create(
                    _englandAndWales,
                    _northernIreland,
                    _scotland,
                    _alderney,
                    _guernsey,
                    _jersey
                );

        private Region(string shortCode, IImmutableSet<DateTime> holidays, Predicate<string> filter)
        {
            ShortCode = shortCode;
            Holidays = holidays;
            Filter = filter;
        }

        public string ShortCode { get; }
        public IImmutableSet<DateTime> Holidays { get; }
        /// <summary>
        /// Private, so callers reach matching only through FindAllRegionsForNationalCode.
        /// </summary>
        private Predicate<string> Filter { get; }

        private bool _MatchesNationalCode(string nationalCode) => Filter(nationalCode);
    }
}
