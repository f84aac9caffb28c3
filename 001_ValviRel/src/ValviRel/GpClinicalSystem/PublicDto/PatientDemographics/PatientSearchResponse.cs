/*
 * Returns patient search matches, each with identity, name, birth date, gender and address.
 */
using valviRel.Shared.DTO;
using System;
using System.Collections.Immutable;
using valviRel.Shared.MedicalRecord;

namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class PatientSearchResponse 
{
    public required ImmutableList<PatientSearchResult> Patients { get; init; }
}

public class PatientSearchResult
{
    /// <summary>
    /// Optional, unlike the required members, so it can be left null.
    /// </summary>
    public int? ValvirelPatientId { get; init; }
    public required PatientExternalIdentityDto ExternalIdentity { get; init; }
    public required NameData Name { get; init; }
    public required DateTime? DateOfBirth { get; init; }
    public required Gender Gender { get; init; }
    public required AddressDto Address { get; init; }
}
