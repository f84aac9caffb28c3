/*
 * Immutable profile update: the terms flag and national code are set once by the constructor and
 * have no setters.
 */
namespace Valvirel.Account.PublicDto;

public class UpdateUserProfileRequest
{
    public UpdateUserProfileRequest(bool? hasAcceptedTermsService, string nationalCode)
    {
        HasAcceptedTermsService = hasAcceptedTermsService;
        NationalCode = nationalCode;
    }

    public bool? HasAcceptedTermsService { get; }
    public string NationalCode { get; }
}
