/*
 * Extends the shared secure-domain checks with amber-list lookups for email addresses and URLs.
 */
namespace valviRel.Shared.Email
{
    public interface IClinicianMessagingDomainValidator : ISecureDomainValidatorShared
    {
        bool IsEmailAddressOnAmberList(string emailAddress);
        bool IsUrlOnAmberList(string url);
    }
}
