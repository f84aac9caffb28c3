/*
 * Enumerates time units in ascending size from Millisecond, with Unknown as the zero default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum UnitofTime
    {
        Unknown,
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    }
}
