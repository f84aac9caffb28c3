/*
 * Lists identity authorisation states; Unknown is the default value 0 when unset.
 */
namespace valviRel.Shared.Classes
{
    public enum AuthorisedStatus
    {
        Unknown,
        AuthorisedIdentity,
        UnAuthorised,
    }
}
