/*
 * Holds read-only From and To strings and an optional Limit, all set by the constructor.
 */
namespace valviRel.Portal.PublicDto;

public class PatientInitiatedWorkingHours(int? limit, string from, string to)
{
    public string From { get; } = from;
    public string To { get; } = to;
    public int? Limit { get; } = limit;
}
