/*
 * Pairs an organisation name with a magic-link token; the private setters leave the constructor as
 * the only public way to set them.
 */
namespace Valvirel.Account.PublicDto
{
    public class WorkspaceSelectionAllowedResponse
    {
        public WorkspaceSelectionAllowedResponse(string organisationName, string magicLinkToken)
        {
            OrganisationName = organisationName;
            MagicLinkToken = magicLinkToken;
        }

        public string OrganisationName { get; private set; }
        public string MagicLinkToken { get; private set; }
    }
}
