/*
 * User-type strings: two come from nameof, and ValviRelTeam is a literal containing a space.
 */
namespace Valvirel.Library.Extensions.Analytics;

public static class ProductAnalyticsUserTypeConstants
{
    public const string Clinician = nameof(Clinician);

    public const string Patient = nameof(Patient);

    public const string ValviRelTeam = "valviRel Team";
}
