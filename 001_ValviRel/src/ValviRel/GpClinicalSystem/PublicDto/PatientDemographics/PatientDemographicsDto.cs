/*
 * Holds one patient's demographics: identity, name, birth date, gender, address and contacts must
 * all be given at creation, while IsRegistered may be left null.
 */
using System;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using System.Collections.Immutable;

namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class PatientDemographicsDto
{
    public required PatientExternalIdentityDto ExternalIdentity { get; init; }
    public required NameData Name { get; init; }
    public required DateTime? DateOfBirth { get; init; }
    public required Gender Gender { get; init; }
    public required AddressDto Address { get; init; }
    public required ImmutableArray<ContactDto> Contacts { get; init; }
    public bool? IsRegistered { get; init; }
}
