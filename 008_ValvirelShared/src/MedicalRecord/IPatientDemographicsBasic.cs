/*
 * Basic demographics on top of name and identity: a nullable birth date, a gender and one address
 * string.
 */
using System;

namespace valviRel.Shared.MedicalRecord
{
    public interface IPatientDemographicsBasic : IPatientIdentityData
    {
        DateTime? DateOfBirth { get; }
        Gender Gender { get; }
        string Address { get; }
    }
}
