/*
 * Session identifier wrapping a Guid, with value equality on that Guid, so two keys built from the
 * same Guid match under Equals, == and as dictionary keys.
 */
using System;

namespace valviRel.Domain
{
    public class SessionKey : ISessionKey, IEquatable<SessionKey>
    {
        public bool Equals(SessionKey other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return PublicKey == other.PublicKey;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check: an instance of a derived type never equals a plain SessionKey,
            // even with the same Guid.
            if (obj.GetType() != GetType()) return false;
            return Equals((SessionKey)obj);
        }

        /// <summary>
        /// Consistent with Equals, because both use only PublicKey.
        /// </summary>
        public override int GetHashCode() => PublicKey.GetHashCode();

        /// <summary>
        /// The static object.Equals handles nulls: two nulls are equal, and a single null never is.
        /// </summary>
        public static bool operator ==(SessionKey left, SessionKey right) => Equals(left, right);

        public static bool operator !=(SessionKey left, SessionKey right) => !Equals(left, right);

        public SessionKey(Guid id) => PublicKey = id;

        public Guid PublicKey { get; }
    }
}
