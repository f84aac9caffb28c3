/*
 * Holds an integer patient ID and exposes IdComparer, which treats two instances as equal when
 * they share a reference, or when both have the same runtime type and the same Id.
 */
using System.Collections.Generic;
using valviRel.Shared.Patient;

namespace valviRel.Shared.Classes
{
    public class PatientInternalIdentity : IPatientInternalIdentity
    {
        public PatientInternalIdentity(int id)
        {
            Id = id;
        }
        public int Id { get; set; }
        public static IEqualityComparer<IPatientInternalIdentity> IdComparer { get; } = new IdEqualityComparer();

        private sealed class IdEqualityComparer: IEqualityComparer<IPatientInternalIdentity>
        {
            public bool Equals(IPatientInternalIdentity x, IPatientInternalIdentity y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (ReferenceEquals(x, null))
                {
                    return false;
                }
                if (ReferenceEquals(y, null))
                {
                    return false;
                }
                // Because of this runtime type check, two different IPatientInternalIdentity
                // implementations with the same Id are never equal.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }
                return x.Id == y.Id;
            }
            public int GetHashCode(IPatientInternalIdentity obj)
            {
                // Equal objects share an Id, so using it as the hash keeps hashes consistent. Id
                // is settable, so it must not change while the object sits in a hashed collection
                // that uses this comparer.
                return obj.Id;
            }
        }
    }
}
