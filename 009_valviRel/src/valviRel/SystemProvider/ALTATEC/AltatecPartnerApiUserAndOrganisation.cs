/*
 * Immutable records for a user and an organisation reached through the partner API connection,
 * each with its own push-data record. UserPushData and OrganisationPushData carry extra reference
 * and location-type values. PartnerApiUser holds one UserPushData, and PartnerApiOrganisation
 * holds one OrganisationPushData plus the organisation's user list. Every constructor stores its
 * arguments as given, with no checks, and every property is get-only, so a value cannot change
 * once it is built.
 */
using System.Collections.Immutable;

namespace valviRel.SystemProvider.ALTATEC
{
    using Domain;

    /// <summary>
    /// Pairs a reference code with a reference GUID, both kept as plain strings with no format
    /// check, so either may be null or empty.
    /// </summary>
    public class UserPushData
    {
        public UserPushData(string gpReferenceCode, string gpReferenceGuid)
        {
            GpReferenceCode = gpReferenceCode;
            GpReferenceGuid = gpReferenceGuid;
        }

        public string GpReferenceCode { get; }
        public string GpReferenceGuid { get; }
    }

    /// <summary>
    /// Location-type id, GUID and description, all held as strings; nothing here checks that they
    /// belong together.
    /// </summary>
    public class OrganisationPushData
    {
        public OrganisationPushData(string locationTypeId, string locationTypeGuid, string locationTypeDescription)
        {
            LocationTypeId = locationTypeId;
            LocationTypeGuid = locationTypeGuid;
            LocationTypeDescription = locationTypeDescription;
        }

        public string LocationTypeId { get; }
        public string LocationTypeGuid { get; }
        public string LocationTypeDescription { get; }
    }

    /// <summary>
    /// Immutable clinician record. ConnectionType is always AltatecPartnerApi. Id is nullable and every
    /// argument is stored unchecked.
    /// </summary>
    public class PartnerApiUser : IAltatecPartnerApiUser
    {
        public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.AltatecPartnerApi;

        public PartnerApiUser(int? id, string displayName, string uniqueId, string securityName, UserRole role, 
            UserPushData userPushData)
        {
            Id = id;
            DisplayName = displayName;
            UniqueId = uniqueId;
            SecurityName = securityName;
            Role = role;
            UserPushData = userPushData;
        }

        public int? Id { get; }
        public string DisplayName { get; }
        public string UniqueId { get; }
        public string SecurityName { get; }
        public UserRole Role { get; }
        public UserPushData UserPushData { get; }
    }

    /// <summary>
    /// Immutable practice record. ConnectionType is always AltatecPartnerApi and HasLocalSystemConnection
    /// is always true.
    /// </summary>
    public class PartnerApiOrganisation : IAltatecSystemOrganisation
    {
        public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.AltatecPartnerApi;
        /// <summary>
        /// Set by the initializer, not the constructor, so every instance reports a local system
        /// connection no matter what it was built from.
        /// </summary>
        public bool HasLocalSystemConnection { get; } = true;
        public PartnerApiOrganisation(string name, string nationalCode, int cdb, Address address, string phoneNumber, 
            ImmutableArray<IPrincipalSystemUser> users, OrganisationPushData organisationPushData)
        {
            Name = name;
            Address = address;
            NationalCode = nationalCode;
            CDB = cdb;
            PhoneNumber = phoneNumber;
            // An empty user list should be passed as ImmutableArray.Empty; a
            // default(ImmutableArray) is stored as is and throws when it is enumerated or its
            // Length is read.
            Users = users;
            OrganisationPushData = organisationPushData;
        }

        public string Name { get; }
        public string NationalCode { get; }
        public int CDB { get; }
        public string PhoneNumber { get; }
        public Address Address { get; }
        public ImmutableArray<IPrincipalSystemUser> Users { get; }
        public OrganisationPushData OrganisationPushData { get; }
    }
}
