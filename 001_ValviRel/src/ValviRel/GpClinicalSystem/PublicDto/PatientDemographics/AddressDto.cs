/*
 * Holds a postal address as init-only strings, set once when the object is built.
 */
namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class AddressDto 
{
    public string HouseName { get; init; }
    public string HouseNumber { get; init; }
    public string Road { get; init; }
    public string Locality { get; init; }
    public string Town { get; init; }
    public string County { get; init; }
    public string PostCode { get; init; }
}
