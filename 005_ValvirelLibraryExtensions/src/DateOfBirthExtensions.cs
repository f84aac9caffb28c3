/*
 * Computes ages from a date of birth, either as whole completed years or as a fractional number of
 * years.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class DateOfBirthExtensions
    {
        public static int GetAgeInYearsInt(this DateTime dateOfBirth)
        {
            return dateOfBirth.GetAgeInYearsAsInt(DateTime.Today);
        }

        public static int GetAgeInYearsAsInt(this DateTime dateOfBirth, DateTime toTime)
        {
            var age = toTime.Year - dateOfBirth.Year;
            // Takes off a year when the birthday has not yet come round that year: someone born in
            // June and measured in March, 24 calendar years later, starts at 24 and ends at 23.
            if (dateOfBirth > toTime.AddYears(-age)) age--;
            return age;
        }

        public static double GetAgeInYearsAtDouble(DateTime dateOfBirth, DateTime toTime)
        {
            var age = dateOfBirth.GetAgeInYearsAsInt(toTime);

            var dateYearsBack = dateOfBirth.AddYears(age);
            var daysAfterBirthday = (toTime - dateYearsBack).TotalDays;
            var daysInAnniversaryYear = (dateYearsBack.AddYears(1) - dateYearsBack).TotalDays;

            // The fraction is days since the last birthday divided by the length of that birthday
            // year, 365 or 366.
            return age + daysAfterBirthday / daysInAnniversaryYear;
        }
    }
}
