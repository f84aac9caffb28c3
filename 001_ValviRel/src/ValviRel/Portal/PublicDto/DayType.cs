namespace valviRel.Portal.PublicDto
{
    /// <summary>
    /// Enum covering all working hours we allow service providers to set per day
    /// </summary>
    public enum DayType
    {
        /// <summary>
        /// Monday is zero, unlike System.DayOfWeek where Sunday is zero, so never cast between
        /// them.
        /// </summary>
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday,
        BankHoliday,
    }
}
