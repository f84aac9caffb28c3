/*
 * Immutable record holding an organisation's name, its national code and two capability flags.
 */
namespace Valvirel.Account.PublicDto
{
    public record NhsOrganisation(string Name, string NationalCode, bool SupportsMultipleWorkspaces, bool IsMentalHealthTrust);
}
