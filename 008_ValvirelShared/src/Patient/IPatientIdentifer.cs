using valviRel.Shared.Classes;
using System;

namespace valviRel.Shared.Patient
{
    /// <summary>
    /// A patient identifier, which is an identifier that uniquely identifies a patient in a record provider at a particular point in time.
    /// </summary>
    public interface IPatientIdentifer : IEquatable<IPatientIdentifer>
    {
        /// <summary>
        /// Implementers of IEquatable should also override Equals(object) and GetHashCode so they
        /// behave the same in dictionaries and sets.
        /// </summary>
        PatientIdentifierType Type { get; }
        string DisplayName();
        PatientExternalId ToPatientExternalId();
    }
}
