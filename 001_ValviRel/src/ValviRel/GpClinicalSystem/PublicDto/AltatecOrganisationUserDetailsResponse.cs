/*
 * Carries the organisations returned for a user, each with a NationalCode, a CDB value and its
 * users' GPSoC logon and display names.
 */
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto;

public class AltatecOrganisationUserDetailsResponse
{
    /// <summary>
    /// Empty builds a new instance on each read, with an empty rather than null organisation list.
    /// </summary>
    public static AltatecOrganisationUserDetailsResponse Empty => new()
    {
        Organisations = ImmutableArray<AltatecOrganisationDetails>.Empty
    };
    public ImmutableArray<AltatecOrganisationDetails>? Organisations { get; set; }
}

public class AltatecOrganisationDetails
{
    public string? NationalCode { get; set; }
    public int? CDB { get; set; }
    public ImmutableArray<AltatecOrganisationUserCredentials>? UserCredentials { get; set; }
}

public class AltatecOrganisationUserCredentials
{
	public string GPSoCUserLogOnName { get; set; }
	public string GPSoCUserDisplayName { get; set; }
}
