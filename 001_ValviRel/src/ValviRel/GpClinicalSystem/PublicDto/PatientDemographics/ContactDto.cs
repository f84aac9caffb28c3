/*
 * Pairs a contact type with its value; both must be set when it is created.
 */
using valviRel.Shared.MedicalRecord;

namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class ContactDto
{
    public required ContactTypeDto Type { get; init; }
    public required string Value { get; init; }
}
