/*
 * Groups an organisation id and name with an immutable array of organisations, all assigned once
 * in the constructor and exposed without setters.
 */
using System.Collections.Immutable;

namespace Valvirel.Account.PublicDto;

public class UserProfileOrganisationResponse
{
    public UserProfileOrganisationResponse(int organisationId, string organisationName, ImmutableArray<Organisation> organisations)
    {
        OrganisationId = organisationId;
        OrganisationName = organisationName;
        Organisations = organisations;
    }

    public int OrganisationId { get; }

    public string OrganisationName { get; }

    public ImmutableArray<Organisation> Organisations { get; }
}
