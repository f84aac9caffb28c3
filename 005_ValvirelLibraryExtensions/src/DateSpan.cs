/*
 * Holds a calendar span as separate year, month and day parts, and may also remember the exact day
 * count it was built from. Between does the core work: it splits the gap between two dates into
 * whole years, whole months and leftover days, flips all three signs when the dates are given in
 * reverse, and records the total days. FromDays also records a day count, but FromYears,
 * FromMonths and FromComponents leave it null. SpanBackFrom turns a span into a TimeSpan, and
 * comparisons measure both spans that way from the current time.
 */
using System;
using System.Diagnostics;

namespace Valvirel.Library.Extensions
{
    [DebuggerDisplay("{DebugDisplay}")]
    public struct DateSpan : IDateSpan, IComparable<DateSpan>, IComparable, IEquatable<DateSpan>
    {
        /// <summary>
        /// Set only when the span was built from a known day count. Two spans with the same parts
        /// but different stored counts are not equal; SpanComponentsEqual is the looser test.
        /// </summary>
        private readonly int? _initialTotalDays;

        public bool Equals(DateSpan other)
        {
            return _initialTotalDays == other._initialTotalDays
                && YearComponent == other.YearComponent
                && MonthComponent == other.MonthComponent
                && DayComponent == other.DayComponent;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DateSpan && Equals((DateSpan)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _initialTotalDays.GetHashCode();
                hashCode = (hashCode * 397) ^ YearComponent;
                hashCode = (hashCode * 397) ^ MonthComponent;
                hashCode = (hashCode * 397) ^ DayComponent;
                return hashCode;
            }
        }

        public static bool operator ==(DateSpan left, DateSpan right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DateSpan left, DateSpan right)
        {
            return !left.Equals(right);
        }

        public static DateSpan Empty => FromDays(0);

        public static DateSpan FromYears(int years)
        {
            return new DateSpan(years, 0, 0, null);
        }

        public static DateSpan FromMonths(int months)
        {
            // Integer division truncates toward zero, so 27 months gives 2 years 3 months, and -15
            // gives -1 year -3 months.
            var years = months / 12;
            var monthAdjunct = months - (years * 12);
            return new DateSpan(years, monthAdjunct, 0, null);
        }

        public static DateSpan FromWeeks(int weeks)
        {
            return FromDays(7 * weeks);
        }

        public static DateSpan FromDays(int days)
        {
            return new DateSpan(0, 0, days, days);
        }

        public static DateSpan DaysBackFromToday(double days)
        {
            var now = DateTime.Today;
            return Between(now.Add(-TimeSpan.FromDays(days)), now);
        }

        public static DateSpan Between(DateTime startDate, DateTime endDate)
        {
            DateTime earlier;
            DateTime later;
            int factor;

            // determine which date is smaller/ later than the other.
            if (startDate <= endDate)
            {
                earlier = startDate;
                later = endDate;
                factor = 1;
            }
            else
            {
                earlier = endDate;
                later = startDate;
                factor = -1;
            }

            var yearsApart = later.Year - earlier.Year;
            var monthsApart = later.Month - earlier.Month;

            // A day-of-month in the later date that is smaller than the one in the earlier date
            // means the last month is incomplete, so that month is not counted.
            if (later.Day < earlier.Day)
            {
                monthsApart--;
            }

            // Borrowing a year keeps months in the range 0..11. From 15 Nov to 10 Feb the raw
            // values are 1 year and -9 months, then -10 after the day check, giving 0 years 2
            // months.
            if (monthsApart < 0)
            {
                yearsApart--;
                monthsApart += 12;
            }

            // Moving the earlier date forward by the whole months leaves the rest of the gap as
            // the day part. AddMonths clamps to the end of the month, so 31 Jan plus one month
            // lands on the last day of February.
            var stDateMovedForwardByYearsApart = earlier.AddMonths((yearsApart * 12) + monthsApart);

            var daysApart = (later - stDateMovedForwardByYearsApart).Days;

            // Stored as a non-negative count truncated to whole days, unlike the signed parts.
            var initialTotalDays = (int)(later - earlier).TotalDays;

            return new DateSpan(factor * yearsApart, factor * monthsApart, factor * daysApart, initialTotalDays);
        }

        public static DateSpan CreateApproximateFromAge(double age, DateGranularity granularity)
        {
            return SpanBackFrom(DateTime.Today, age, granularity);
        }

        public static DateSpan SpanBackFrom(DateTime initial, double age, DateGranularity granularity)
        {
            DateTime initialDate;

            switch (granularity)
            {
                case DateGranularity.Day:
                    // Day granularity drops any fraction, so 3.9 goes back 3 days.
                    var daysBack = (int)age;
                    initialDate = initial.AddDays(-daysBack);
                    break;
                case DateGranularity.Month:
                    initialDate = _MinusMonths(initial, age);
                    break;
                case DateGranularity.Year:
                    var yearsBack = (int)age;
                    var fractionalPart = age - yearsBack;
                    // The fractional year becomes months: 2.5 at Year granularity goes back 2
                    // years and then 6 months.
                    initialDate = _MinusMonths(initial.AddYears(-yearsBack), (fractionalPart * 12));
                    break;
                default:
                    throw new ArgumentException("granularity");
            }

            return Between(initialDate, initial);
        }

        private static DateTime _MinusMonths(DateTime initial, double months)
        {
            // Whole months come off first. The leftover fraction is scaled by the length of the
            // month before the new date, so 0.5 with a 30-day previous month removes 15 days.
            var monthsAsFloat = (int)months;
            var monthFraction = months - monthsAsFloat;

            var backInMonths = initial.AddMonths(-monthsAsFloat);

            var daysInMonth = (backInMonths - backInMonths.AddMonths(-1)).TotalDays;

            var daysBack = (int)(monthFraction * daysInMonth);

            return backInMonths.AddDays(-daysBack);
        }

        public static DateSpan FromComponents(int yearComponent, int monthComponent, int dayComponent)
        {
            return new DateSpan(yearComponent, monthComponent, dayComponent, null);
        }

        private DateSpan(int yearComponent, int monthComponent, int dayComponent, int? initialTotalDays)
        {
            YearComponent = yearComponent;
            MonthComponent = monthComponent;
            DayComponent = dayComponent;

            _initialTotalDays = initialTotalDays;
        }

        public int YearComponent { get; }

        public int MonthComponent { get; }

        public int DayComponent { get; }

        public string ComponentDisplay => $"{YearComponent}y {MonthComponent}m {DayComponent}d";

        public string DebugDisplay => $"{ComponentDisplay}: InitialDays:{_initialTotalDays}";

        public TimeSpan SpanBackFrom(DateTime time)
        {
            // A stored day count takes priority, so spans from Between or FromDays give the same
            // length whatever time is passed in.
            if (_initialTotalDays.HasValue)
            {
                return TimeSpan.FromDays(_initialTotalDays.Value);
            }

            // Without a stored count the length depends on the reference time, because months and
            // years vary in their number of days.
            var initialDate = time.AddYears(-YearComponent)
                .AddMonths(-MonthComponent).AddDays(-DayComponent);

            return time - initialDate;
        }

        public enum DateGranularity
        {
            None,
            [EnumDescription("d")]
            Day,
            [EnumDescription("m")]
            Month,
            [EnumDescription("y")]
            Year
        }

        public string GetAgeDisplay()
        {
            var display = GetValueAndDisplay();
            return $"{display.Item1}{display.Item2.GetDescription()}";
        }

        public Tuple<int, DateGranularity> GetValueAndDisplay()
        {
            // Spans under a month show days, spans under two years show total months (1y 3m gives
            // 15m), and longer spans show whole years only.
            if (YearComponent == 0 && MonthComponent == 0)
            {
                return Tuple.Create(DayComponent, DateGranularity.Day);
            }

            if (YearComponent < 2)
            {
                return Tuple.Create(YearComponent * 12 + MonthComponent, DateGranularity.Month);
            }

            return Tuple.Create(YearComponent, DateGranularity.Year);
        }

        public override string ToString()
        {
            return DebugDisplay;
        }

        public bool SpanComponentsEqual(DateSpan other)
        {
            return YearComponent == other.YearComponent
                && MonthComponent == other.MonthComponent
                && DayComponent == other.DayComponent;
        }

        public static bool operator <(DateSpan left, DateSpan right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(DateSpan left, DateSpan right)
        {
            return Compare(left, right) > 0;
        }

        public static bool operator <=(DateSpan left, DateSpan right)
        {
            return Compare(left, right) <= 0;
        }

        public static bool operator >=(DateSpan left, DateSpan right)
        {
            return Compare(left, right) >= 0;
        }

        public static int Compare(DateSpan left, DateSpan right)
        {
            return left.CompareTo(right);
        }

        public int CompareTo(DateSpan other)
        {
            // Both spans are measured from the same moment. Spans without a stored count therefore
            // compare by their length right now: 1 month against 30 days can fall either way
            // depending on the current month.
            var now = DateTime.Now;

            var timeBackForThis = this.SpanBackFrom(now);
            var timeBackForOther = other.SpanBackFrom(now);

            return timeBackForThis.CompareTo(timeBackForOther);
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(null, obj)) return 1;
            if (!(obj is DateSpan)) throw new ArgumentException("Object must be of type DateSpan");
            return CompareTo((DateSpan)obj);
        }
    }
}
