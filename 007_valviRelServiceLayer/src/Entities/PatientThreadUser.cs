/*
 * Identifies a user on a patient thread. Equality, hashing and the == and != operators all use Id
 * alone, so two instances with the same Id but a different name or email count as equal.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Shows name and email in the debugger's variable view.
    /// </summary>
    [DebuggerDisplay("{DebugDisplay}")]
    public class PatientThreadUser : IEquatable<PatientThreadUser>
    {
        public string DebugDisplay => $"{Name} - ({Email})";
        public bool Equals(PatientThreadUser other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact runtime type, so a derived-type instance never equals a base
            // instance through this overload.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((PatientThreadUser)obj);
        }

        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// Goes through the static object.Equals, which handles null on either side before calling
        /// the overrides.
        /// </summary>
        public static bool operator ==(PatientThreadUser left, PatientThreadUser right) => Equals(left, right);

        public static bool operator !=(PatientThreadUser left, PatientThreadUser right) => !Equals(left, right);

        public PatientThreadUser(string id, string name, string email)
        {
            Id = id;
            Name = name;
            Email = email;
        }

        public string Id { get; }
        public string Name { get; }
        public string Email { get; }
    }
}
