/*
 * Wraps an NHS number string as an immutable patient identifier with value equality based on an
 * exact string match. CreateIfSetOrNull skips blank input. DisplayName exposes the raw value,
 * Redacted gives a masked form for logs, and ToPatientExternalId converts the number to the shared
 * external id. The typed Equals is the single point that the object Equals, the interface Equals
 * and both operators all call.
 */
using System;
using System.Diagnostics;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;

namespace valviRel.Shared.Patient
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class NhsNumber : IPatientIdentifer, IEquatable<IPatientIdentifer>, IEquatable<NhsNumber>
    {
        public string DebugDisplay => NHSNumber;

        [CanBeNull]
        public static NhsNumber CreateIfSetOrNull(string nhsNumber)
        {
            // Null, empty and whitespace-only input yields null rather than an identifier.
            if (nhsNumber.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            return new NhsNumber(nhsNumber);
        }

        public PatientIdentifierType Type { get; } = PatientIdentifierType.NhsNumber;

        /// <summary>
        /// Any string is accepted here, including null or blank; only the factory rejects those.
        /// </summary>
        public NhsNumber(string nhsNumber)
        {
            NHSNumber = nhsNumber;
        }

        public string NHSNumber { get; }

        public string DisplayName()
        {
            return NHSNumber;
        }

        public string Redacted()
        {
            return NHSNumber.RedactNhsNumber();
        }

        public PatientExternalId ToPatientExternalId()
        {
            return PatientExternalId.CreateNhsNumber(NHSNumber);
        }

        public bool Equals(NhsNumber other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Ordinal and case-sensitive, so no normalisation of spaces or case happens before
            // comparing.
            return string.Equals(NHSNumber, other.NHSNumber);
        }

        bool IEquatable<IPatientIdentifer>.Equals(IPatientIdentifer other)
        {
            // A non-NHS identifier becomes null through the cast and so is never equal.
            return Equals(other as NhsNumber);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A derived type never equals a base instance, because the runtime types must be
            // identical.
            if (obj.GetType() != GetType()) return false;
            return Equals((NhsNumber)obj);
        }

        public override int GetHashCode()
        {
            // A null number hashes to 0, consistent with two null numbers comparing equal.
            return NHSNumber?.GetHashCode() ?? 0;
        }

        public static bool operator ==(NhsNumber left, NhsNumber right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NhsNumber left, NhsNumber right)
        {
            return !Equals(left, right);
        }
    }
}
