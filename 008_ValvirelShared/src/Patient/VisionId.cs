/*
 * Holds a national code and an integer patient id as an immutable patient identifier that is
 * compared by value. DisplayName joins both parts with an underscore for the debugger view, and
 * ToPatientExternalId passes them to PatientExternalId.CreateVision. Equality checks both fields,
 * and the operators go through the object override.
 */
using System;
using System.Diagnostics;
using valviRel.Shared.Classes;

namespace valviRel.Shared.Patient
{
    [DebuggerDisplay("{" + nameof(DebugDisplay) + "}")]
    public class VisionId : IPatientIdentifer, IEquatable<IPatientIdentifer>, IEquatable<VisionId>
    {
        public string DebugDisplay => DisplayName();
        
        public PatientIdentifierType Type { get; } = PatientIdentifierType.VisionId;
        
        /// <summary>
        /// Nothing is validated here: a null national code or any id, including zero or a negative
        /// number, is stored as given.
        /// </summary>
        public VisionId(string nationalCode, int patientId)
        {
            NationalCode = nationalCode;
            PatientId = patientId;
        }
        public string NationalCode { get; }
        public int PatientId { get; }

        public string DisplayName()
        {
            return $"{NationalCode}_{PatientId}";
        }

        public PatientExternalId ToPatientExternalId()
        {
            return PatientExternalId.CreateVision(NationalCode, PatientId);
        }
        
        #region Equality
        public bool Equals(VisionId other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return PatientId == other.PatientId && NationalCode == other.NationalCode;
        }

        /// <summary>
        /// Another identifier type becomes null under the as cast, so the comparison returns false.
        /// </summary>
        bool IEquatable<IPatientIdentifer>.Equals(IPatientIdentifer other) => Equals(other as VisionId);

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((VisionId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 137 wrap on overflow, and a null code adds 0; for
                // id 5 and a null code the hash is 685.
                return (PatientId.GetHashCode() * 137) ^ (NationalCode != null ? NationalCode.GetHashCode() : 0);
            }
        }

        public static bool operator ==(VisionId left, VisionId right)
        {
            // object.Equals gives true for two nulls and false for one, and otherwise calls the
            // Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(VisionId left, VisionId right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
