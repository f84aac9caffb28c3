/*
 * Wraps the organisation details in a read-only property set by the constructor.
 */
namespace Valvirel.Account.PublicDto;

public class UserProfileResponse
{
    public UserProfileResponse(UserProfileOrganisationResponse organisationResponse)
    {
        OrganisationResponse = organisationResponse;
    }

    public UserProfileOrganisationResponse OrganisationResponse { get; }
}
