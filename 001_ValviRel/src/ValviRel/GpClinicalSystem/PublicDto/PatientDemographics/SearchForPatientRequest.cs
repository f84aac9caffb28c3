/*
 * Patient search criteria with a local check on the date-of-birth parts; the name, postcode and
 * identifier fields are not checked here.
 */
using System;

namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics;

public class SearchForPatientRequest
{
    public string NhsNumber { get; set; }
    public string ChiNumber { get; set; }
    public string MrnNumber { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Postcode { get; set; }
    public int? DateOfBirthYear { get; set; }
    public int? DateOfBirthMonth { get; set; }
    public int? DateOfBirthDay { get; set; }
    /// <summary>
    /// Returns false when any date part that is given is out of range: year 1900–2050, month 1–12,
    /// day 1–31.
    /// </summary>
    public bool IsValid()
    {
        if (DateOfBirthYear.HasValue && (DateOfBirthYear < 1900 || DateOfBirthYear > 2050)) return false;
        if (DateOfBirthMonth.HasValue && (DateOfBirthMonth < 1 || DateOfBirthMonth > 12)) return false;
        if (DateOfBirthDay.HasValue && (DateOfBirthDay < 1 || DateOfBirthDay > 31)) return false;

        // Only when all three parts are present is the full date tested. For example, 2023, 2, 29
        // passes the range checks, but the DateTime constructor throws, so the method returns
        // false. A partial date such as month 2 with day 31 and no year passes.
        if (DateOfBirthYear.HasValue && DateOfBirthMonth.HasValue && DateOfBirthDay.HasValue)
        {
            try
            {
                // Built only to trigger the constructor's validation; the value is not used.
                var dob = new DateTime(DateOfBirthYear.Value, DateOfBirthMonth.Value, DateOfBirthDay.Value);
            }
            catch
            {
                return false;
            }
        }

        return true;
    }
}
