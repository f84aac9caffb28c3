/*
 * An immutable set of patient details: names, phone, email, birth date, gender, NHS number,
 * postcode, organisation code and id, and external identity, all set once through the constructor.
 */
namespace valviRel.Shared.DTO.PatientTriage
{
    public class TokenRequest
    {
        /// <summary>
        /// orgCode is listed first but assigned last, which has no effect because each line sets a
        /// different property. The external identity and email default to null, so callers may
        /// leave them out.
        /// </summary>
        public TokenRequest(string orgCode, string surname, string name, string phoneNumber, System.DateTime? dateOfBirth, string gender, string nhsNumber, int? organisationId, string postCode, PatientExternalIdentityDto externalIdentity = null, string emailAddress = null)
        {
            Surname = surname;
            Name = name;
            PhoneNumber = phoneNumber;
            DateOfBirth = dateOfBirth;
            Gender = gender;
            NhsNumber = nhsNumber;
            OrganisationId = organisationId;
            PostCode = postCode;
            EmailAddress = emailAddress;
            OrgCode = orgCode;
            ExternalIdentity = externalIdentity;
        }
        public string OrgCode { get; }
        /// <summary>
        /// Uses DateTime rather than the DateTimeOffset used by the other patient types, so no
        /// offset is carried with the birth date.
        /// </summary>
        public System.DateTime? DateOfBirth { get; }
        public string Surname { get; }
        public string Name { get; }
        public string PhoneNumber { get; }
        public string EmailAddress { get; }
        public string Gender { get; }
        public string NhsNumber { get; }
        public int? OrganisationId { get; }
        public string PostCode { get; }
        public PatientExternalIdentityDto ExternalIdentity { get; }
    }
}
