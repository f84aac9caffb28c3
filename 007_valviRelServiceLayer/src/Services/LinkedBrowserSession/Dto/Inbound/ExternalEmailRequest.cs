/*
 * Immutable inbound payload with the contact details needed to open an email window for an
 * external contact. Each value is set once through the primary constructor and exposed through a
 * get-only property, so a handler cannot change it after the payload is built.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class ExternalEmailRequest(
    string emailAddress,
    string contactId,
    string displayName,
    string organisationName,
    EmailContactService service,
    EmailContactInstitution institution,
    EmailContactSourceType contactSourceType,
    bool isHidden,
    string notes)
{
    public string EmailAddress { get; } = emailAddress;

    public string ContactId { get; } = contactId;

    public string DisplayName { get; } = displayName;

    public string OrganisationName { get; } = organisationName;

    public EmailContactService Service { get; } = service;

    public EmailContactInstitution Institution { get; } = institution;

    public EmailContactSourceType ContactSourceType { get; } = contactSourceType;

    public bool IsHidden { get; } = isHidden;

    public string Notes { get; } = notes;
}
