/*
 * Wraps a CHI number string as an immutable patient identifier that is equal to another only when
 * the strings match exactly. CreateIfSetOrNull filters out blank input, DisplayName returns the
 * raw string, and Redacted masks it through the same helper used for NHS numbers.
 * ToPatientExternalId converts it to the shared external id form. Each equality route, including
 * both operators and the interface Equals, ends in the typed Equals.
 */
using System;
using System.Diagnostics;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;

namespace valviRel.Shared.Patient
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class ChiNumber : IPatientIdentifer, IEquatable<IPatientIdentifer>, IEquatable<ChiNumber>
    {
        public string DebugDisplay => CHINumber;

        [CanBeNull]
        public static ChiNumber CreateIfSetOrNull(string chiNumber)
        {
            // Null, empty and whitespace-only strings all give null instead of an identifier.
            if (chiNumber.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            return new ChiNumber(chiNumber);
        }

        public PatientIdentifierType Type { get; } = PatientIdentifierType.ChiNumber;

        /// <summary>
        /// The constructor accepts any string, including null or blank; only the factory filters
        /// those out.
        /// </summary>
        public ChiNumber(string chiNumber)
        {
            CHINumber = chiNumber;
        }

        public string CHINumber { get; }

        public string DisplayName()
        {
            return CHINumber;
        }

        public string Redacted()
        {
            return CHINumber.RedactNhsNumber();
        }

        public PatientExternalId ToPatientExternalId()
        {
            return PatientExternalId.CreateChiNumber(CHINumber);
        }

        public bool Equals(ChiNumber other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // This is an ordinal, case-sensitive comparison, so values that differ only in case or
            // spacing are different ids.
            return string.Equals(CHINumber, other.CHINumber);
        }

        bool IEquatable<IPatientIdentifer>.Equals(IPatientIdentifer other)
        {
            // An identifier of another class casts to null here and compares false.
            return Equals(other as ChiNumber);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly before any strings are compared.
            if (obj.GetType() != GetType()) return false;
            return Equals((ChiNumber)obj);
        }

        public override int GetHashCode()
        {
            // A null number hashes to 0, which agrees with Equals treating two null numbers as
            // equal.
            return CHINumber?.GetHashCode() ?? 0;
        }

        public static bool operator ==(ChiNumber left, ChiNumber right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ChiNumber left, ChiNumber right)
        {
            return !Equals(left, right);
        }
    }
}
