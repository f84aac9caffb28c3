/*
 * Extends the base contact request with the email address to add.
 */
namespace valviRel.Shared.DTO.ExternalEmail;

public class AddContactRequest : BaseContactRequest
{
    public string EmailAddress { get; set; }
}
