using valviRel.ServiceLayer.Entities.ClinicianMessaging;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>Where a clinician email contact comes from.</summary>
    public enum EmailContactSourceType
    {
        ValviRel,
        OrganisationContact,
        NationalContact,
        UserCreated,
        EmailContact,
        UserCreatedEmailContact
    }

    public class EmailContactService
    {
        public EmailContactService(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
    }

    public class EmailContactInstitution
    {
        public EmailContactInstitution(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
    }

    /// <summary>
    /// A clinician email contact, with the row versions the server needs back when it is saved.
    /// </summary>
    public class EmailContact : IEmailable
    {
        public EmailContact(
            string contactIdentity,
            string emailAddress,
            string displayName = null,
            string organisationName = null,
            EmailContactService service = null,
            EmailContactInstitution institution = null,
            EmailContactSourceType sourceType = EmailContactSourceType.UserCreated,
            bool hidden = false,
            string notes = null,
            string rowVersionBase64 = null,
            string organisationContactDataRowVersionBase64 = null,
            string phoneNumber = null,
            string websiteUrl = null)
        {
            ExternalEmailContactId = contactIdentity;
            EmailAddress = emailAddress;
            DisplayName = displayName;
            OrganisationName = organisationName;
            Service = service;
            Institution = institution;
            ContactSourceType = sourceType;
            IsHidden = hidden;
            Notes = notes;
            RowVersionBase64 = rowVersionBase64;
            OrganisationContactDataRowVersionBase64 = organisationContactDataRowVersionBase64;
            PhoneNumber = phoneNumber;
            WebsiteUrl = websiteUrl;
        }

        public string ExternalEmailContactId { get; }
        public string EmailAddress { get; }
        public string DisplayName { get; }
        public string OrganisationName { get; }
        public EmailContactService Service { get; }
        public EmailContactInstitution Institution { get; }
        public EmailContactSourceType ContactSourceType { get; }
        public bool IsHidden { get; }
        public string Notes { get; }
        public string RowVersionBase64 { get; }
        public string OrganisationContactDataRowVersionBase64 { get; }
        public string PhoneNumber { get; }
        public string WebsiteUrl { get; }

        public string DisplayServiceName => Service?.Name ?? string.Empty;
        public string DisplayOrganisationName => Institution?.Name ?? OrganisationName ?? string.Empty;
    }
}
