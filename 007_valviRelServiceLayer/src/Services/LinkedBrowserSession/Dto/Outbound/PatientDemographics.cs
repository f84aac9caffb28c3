/*
 * Builds the outbound demographics payload from the shared IPatientDemographics model. The mapping
 * copies name segments, contact details, gender, date of birth and external identity. Each nested
 * part of the source may be null. Missing parts become empty arrays or null fields rather than
 * errors, and only a null source throws.
 */
using System;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.Extensions;
using valviRel.Shared.MedicalRecord;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class PatientDemographics(
    ContactDetails contact,
    Gender gender,
    DateTime? dateOfBirth,
    PatientExternalIdentityDto patientExternalIdentityDto,
    NameData patientName)
{
    public ContactDetails Contact { get; } = contact;

    public Gender Gender { get; } = gender;

    public DateTime? DateOfBirth { get; } = dateOfBirth;

    public PatientExternalIdentityDto PatientExternalIdentityDto { get; } = patientExternalIdentityDto;

    public NameData PatientName { get; } = patientName;

    /// <summary>
    /// Copies the fields into a new instance. The result always has a non-null Contact and
    /// PatientName, even when the matching source parts are null.
    /// </summary>
    public static PatientDemographics MapSharedToDto(IPatientDemographics demographics)
    {
        if (demographics == null)
        {
            throw new ArgumentNullException(nameof(demographics));
        }

        var shared = demographics.PatientName;
        // Each null part along a path becomes an empty array. For example, a patient with no
        // nickname gets a Nickname segment whose three arrays are all empty.
        var nameData = new NameData( // from .Usual
            new NameDataSegment(shared?.Usual?.Prefix ?? [],
                shared?.Usual?.Given ?? [],
                shared?.Usual?.Family ?? []),
            new NameDataSegment( // from .Nickname
                shared?.Nickname?.Prefix ?? [],
                shared?.Nickname?.Given ?? [],
                shared?.Nickname?.Family ?? []));

        // Stays null when the source has no identity, because the null-conditional skips the
        // conversion.
        var patientExternalIdentityDto = demographics.PatientIdentity?.ToPatientExternalIdentityDto();

        var contactDetails = demographics.Contact;

        // Built even when the source contact is null, in which case all five fields are null.
        var contact =
            new ContactDetails(contactDetails?.Email,
                contactDetails?.MobileTelephone,
                contactDetails?.HomeTelephone,
                contactDetails?.WorkTelephone,
                contactDetails?.Address);

        // A null result counts as a failed mapping. It is logged and then replaced by
        // default(Gender), the enum's zero value.
        var gender = demographics.Gender.TryCastEnumDirect<Gender>();
        if (gender == null)
        {
            Log.Warning("Could not map gender {Gender}", demographics.Gender);
        }

        return new PatientDemographics(contact,
            gender ?? default,
            demographics.DateOfBirth,
            patientExternalIdentityDto,
            nameData);
    }
}

/// <summary>
/// Contact fields copied from the source as strings, any of which may be null.
/// </summary>
public class ContactDetails(
    string email,
    string mobileTelephone,
    string homeTelephone,
    string workTelephone,
    string address)
{
    public string Email { get; } = email;

    public string MobileTelephone { get; } = mobileTelephone;

    public string HomeTelephone { get; } = homeTelephone;

    public string WorkTelephone { get; } = workTelephone;

    public string Address { get; } = address;
}

public class NameData(NameDataSegment usual, NameDataSegment nickname)
{
    public NameDataSegment Usual { get; } = usual;

    public NameDataSegment Nickname { get; } = nickname;
}

/// <summary>
/// Name parts kept as lists of strings, because a name can have several prefixes, given names or
/// family names.
/// </summary>
public class NameDataSegment(
    System.Collections.Immutable.ImmutableArray<string> prefix,
    System.Collections.Immutable.ImmutableArray<string> given,
    System.Collections.Immutable.ImmutableArray<string> family)
{
    public System.Collections.Immutable.ImmutableArray<string> Prefix { get; } = prefix;

    public System.Collections.Immutable.ImmutableArray<string> Given { get; } = given;

    public System.Collections.Immutable.ImmutableArray<string> Family { get; } = family;
}
