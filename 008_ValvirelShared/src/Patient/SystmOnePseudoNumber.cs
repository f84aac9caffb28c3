/*
 * Wraps a national code and a pseudo number as an immutable patient identifier that is compared by
 * value. CreateIfSetOrNull guards construction, and DisplayName joins both parts for the debugger
 * view. ToPatientExternalId passes the pair to PatientExternalId.CreateSystmOne, and equality,
 * hashing and the operators all compare the two strings.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;

namespace valviRel.Shared.Patient
{
    [DebuggerDisplay("{" + nameof(DebugDisplay) + "}")]
    public class SystmOnePseudoNumber : IPatientIdentifer, IEquatable<IPatientIdentifer>, IEquatable<SystmOnePseudoNumber>
    {
        public string DebugDisplay => DisplayName();

        /// <summary>
        /// Returns null instead of an instance when either part fails IsNullEmptyOrWhiteSpace, so a
        /// missing half means no identifier at all; the constructor itself stores any values, null
        /// included.
        /// </summary>
        public static SystmOnePseudoNumber CreateIfSetOrNull(string nationalCode, string pseudoNumber)
        {
            if (nationalCode.IsNullEmptyOrWhiteSpace() ||
                pseudoNumber.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            return new SystmOnePseudoNumber(nationalCode, pseudoNumber);
        }
        
        public PatientIdentifierType Type { get; } = PatientIdentifierType.SystmOnePseudoNumber;
        public SystmOnePseudoNumber(string nationalCode, string pseudoNumber)
        {
            NationalCode = nationalCode;
            PseudoNumber = pseudoNumber;
        }
        public string NationalCode { get; }
        public string PseudoNumber { get; }

        public string DisplayName()
        {
            // With national code "X1" and pseudo number "42" this yields "X1_42".
            return $"{NationalCode}_{PseudoNumber}";
        }

        public PatientExternalId ToPatientExternalId()
        {
            return PatientExternalId.CreateSystmOne(NationalCode, PseudoNumber);
        }
        
        #region Equality
        public bool Equals(SystmOnePseudoNumber other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return PseudoNumber == other.PseudoNumber && NationalCode == other.NationalCode;
        }

        /// <summary>
        /// The as cast turns any other identifier type into null, which the typed Equals answers
        /// with false.
        /// </summary>
        bool IEquatable<IPatientIdentifer>.Equals(IPatientIdentifer other) => Equals(other as SystmOnePseudoNumber);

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
            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance here.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((SystmOnePseudoNumber)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing, and a null
            // string adds 0, consistent with Equals treating two nulls as equal.
            unchecked
            {
                return ((PseudoNumber != null ? PseudoNumber.GetHashCode() : 0) * 397) ^ (NationalCode != null ? NationalCode.GetHashCode() : 0);
            }
        }

        public static bool operator ==(SystmOnePseudoNumber left, SystmOnePseudoNumber right)
        {
            // object.Equals is true for two nulls and false for one null, and otherwise calls the
            // overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(SystmOnePseudoNumber left, SystmOnePseudoNumber right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
