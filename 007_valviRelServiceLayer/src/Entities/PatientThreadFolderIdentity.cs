using System;
using System.Collections.Immutable;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Represents a unique identifier of a folder whose children are patient threads entities.
    /// Equalitiy between PatientThreadFolderIdentity instances is structural,
    /// i.e. two folder identifiers are equal to each other if their properties are equal.
    /// </summary>
    [DebuggerDisplay("{" + nameof(DebugDisplay) + "}")]
    public class PatientThreadFolderIdentity : IEquatable<PatientThreadFolderIdentity>
    {
        /// <summary>
        /// Holds the normalized child ids used only for equality and hashing.
        /// </summary>
        private readonly CollectionKey<string> _childEntityIdComparison;

        public string DebugDisplay => $"{ViewType}:{EntityId}";

        public bool Equals(PatientThreadFolderIdentity other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Compares the order-free comparison keys, never the raw arrays, matching GetHashCode.
            return EntityId == other.EntityId
                && _childEntityIdComparison.EqualsSafe(other._childEntityIdComparison)
                && ViewType == other.ViewType;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match keeps equality symmetric if a subclass adds state.
            if (obj.GetType() != GetType()) return false;
            return Equals((PatientThreadFolderIdentity)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 is allowed to overflow and wrap; unchecked keeps that from
            // throwing in a checked build.
            unchecked
            {
                var hashCode = (EntityId != null ? EntityId.GetHashCode() : 0);
                // Uses the comparison key rather than ChildEntityIds so keys that are equal by
                // Equals also get equal hash codes.
                hashCode = (hashCode * 397) ^ _childEntityIdComparison.GetHashCodeSafe();
                hashCode = (hashCode * 397) ^ (int)ViewType;
                return hashCode;
            }
        }

        public static bool operator ==(PatientThreadFolderIdentity left, PatientThreadFolderIdentity right)
        {
            // Static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(PatientThreadFolderIdentity left, PatientThreadFolderIdentity right)
        {
            return !Equals(left, right);
        }

        public PatientThreadFolderIdentity(
            string entityId,
            ImmutableArray<string> childEntityIds,
            FolderViewType viewType
        )
        {
            EntityId = entityId;
            ChildEntityIds = childEntityIds;
            // The comparison key is built once from distinct, ordered ids, so equality and hashing
            // ignore duplicates and order; ChildEntityIds keeps the ids as given.
            _childEntityIdComparison = CollectionKey.CreateDistinctAndOrder(childEntityIds);
            ViewType = viewType;
        }

        /// <summary>
        /// Gets the unique identifier of folder entity.
        /// </summary>
        public string EntityId { get; }

        /// <summary>
        /// Gets the collection which represents the unique identifiers of patient threads
        /// contained directly within the current folder.
        /// </summary>
        public ImmutableArray<string> ChildEntityIds { get; }

        /// <summary>
        /// Gets the type of view which produced data for the identifier.
        /// </summary>
        public FolderViewType ViewType { get; }
    }
}
