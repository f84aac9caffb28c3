/*
 * Precomputed date-of-birth values for display: the date, the age span up to today and three
 * display strings.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class DateOfBirthData
    {
        public const string UnknownDisplay = "Unknown";
        
        public static DateOfBirthData From(DateTime dateOfBirth)
        {
            // The age is measured against DateTime.Today when the object is created and is never
            // refreshed afterwards.
            DateSpan dateSpan = DateSpan.Between(dateOfBirth, DateTime.Today);
            // In the format string, "/" is the current culture's date separator, so 7 March 1980
            // gives "07/03/1980" only where that separator is a slash.
            return new DateOfBirthData(dateOfBirth, dateSpan, dateOfBirth.ToString("dd/MM/yyyy"), dateSpan.GetAgeDisplay(), dateOfBirth.GetDateTimeAsNhsApprovedString());
        }

        /// <summary>
        /// Each read builds a new instance, and DateOfBirth is today rather than null, so unknown
        /// has to be detected by comparing a display string with UnknownDisplay.
        /// </summary>
        public static DateOfBirthData Unknown => new DateOfBirthData(DateTime.Today, DateSpan.Empty, UnknownDisplay, UnknownDisplay, UnknownDisplay);

        public DateOfBirthData(DateTime? dateOfBirth, DateSpan ageSpan, string dateDisplay, string ageDisplay, string fullDisplay)
        {
            DateOfBirth = dateOfBirth;
            AgeSpan = ageSpan;
            DateDisplay = dateDisplay;
            AgeDisplay = ageDisplay;
            FullDisplay = fullDisplay;
        }

        public DateTime? DateOfBirth { get; }
        public DateSpan AgeSpan { get; }
        public string DateDisplay { get; }
        public string FullDisplay { get; }
        public string AgeDisplay { get; }
    }
}
