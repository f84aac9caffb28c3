/*
 * An immutable patient id made of two integers, Cdb and SystemId, with value equality over both
 * parts. CreateIfSetOrNull builds one only from two present values, and DisplayName renders it as
 * "Cdb_SystemId", so Cdb 1 and SystemId 4 give "1_4". The interface Equals, the object Equals and
 * both operators all end in the typed Equals, so two instances with equal parts count as the same
 * id and hash alike.
 */
using System;
using System.Diagnostics;
using valviRel.Shared.Classes;

namespace valviRel.Shared.Patient
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class AltatecId : IPatientIdentifer, IEquatable<IPatientIdentifer>, IEquatable<AltatecId>
    {
        public string DebugDisplay => DisplayName();

        /// <summary>
        /// Returns null when either part is missing, so a half-known id is never built.
        /// </summary>
        public static AltatecId CreateIfSetOrNull(int? cdb, int? systemId)
        {
            if (!cdb.HasValue || !systemId.HasValue)
            {
                return null;
            }

            return new AltatecId(cdb.Value, systemId.Value);
        }

        public PatientIdentifierType Type { get; } = PatientIdentifierType.AltatecId;

        public AltatecId(int cdb, int systemId)
        {
            Cdb = cdb;
            SystemId = systemId;
        }

        public int Cdb { get; }

        public int SystemId { get; }

        public string DisplayName()
        {
            return $"{Cdb}_{SystemId}";
        }

        public PatientExternalId ToPatientExternalId()
        {
            return PatientExternalId.CreateAltatec(Cdb, SystemId);
        }

        public bool Equals(AltatecId other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return SystemId == other.SystemId && Cdb == other.Cdb;
        }

        /// <summary>
        /// An identifier of any other class casts to null here and so compares false.
        /// </summary>
        bool IEquatable<IPatientIdentifer>.Equals(IPatientIdentifer other)
        {
            return Equals(other as AltatecId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a derived class never equals
            // a plain AltatecId.
            if (obj.GetType() != GetType()) return false;
            return Equals((AltatecId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: SystemId 4 and Cdb 1 give 1588 XOR 1 = 1589; unchecked lets the
                // multiply wrap instead of throwing for large SystemIds.
                return (SystemId * 397) ^ Cdb;
            }
        }

        public static bool operator ==(AltatecId left, AltatecId right)
        {
            // The static object.Equals returns true for two nulls and false for one null before it
            // calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(AltatecId left, AltatecId right)
        {
            return !Equals(left, right);
        }
    }
}
