/*
 * A section that wraps a TagItem. Equality and hashing use only the tag's identity, so two items
 * with different display names but the same Id compare equal.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    [DebuggerDisplay("{Tag.Name}")]
    public class TagSection : ISection<TagSection>
    {
        public bool Equals(TagSection other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Type == other.Type && Tag.Id.EqualsSafe(other.Tag.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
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

            return Equals((TagSection)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                // Hashes the same fields that Equals checks, so equal sections hash alike.
                hashCode = (hashCode * 397) ^ Tag.Id.GetHashCodeSafe();
                return hashCode;
            }
        }

        public static bool operator ==(TagSection left, TagSection right) => Equals(left, right);
        public static bool operator !=(TagSection left, TagSection right) => !Equals(left, right);

        /// <summary>
        /// Fixed at Tag, which is the value SectionExtensions and TaggingViewModel switch on.
        /// </summary>
        public SectionType Type { get; } = SectionType.Tag;

        public TagSection(TagItem tag)
        {
            Tag = tag;
        }

        public TagItem Tag { get; }
    }
}
