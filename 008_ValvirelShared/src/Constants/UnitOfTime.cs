/*
 * Units of time in ascending order after Unknown, which is 0 and so the value of an unset field.
 */
namespace valviRel.Shared.Constants;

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
