/*
 * Two search shapes: one by NHS number and name, and one by patient-entered name, date of birth as
 * a string, and postcode part.
 */
namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class StructuredPatientSearchRequest
{
    public string NhsNumber { get; init; }
    public string FirstName { get; init; }
    public string LastName { get; init; }
}

public class StructuredPatientInitiatedSearchRequest
{
    public string FirstName { get; init; }
    public string LastName { get; init; }
    public string Dob { get; init; }
    public string PostcodePart { get; init; }
}
