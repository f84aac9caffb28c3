/*
 * Represents an ordered folder path for message templates as an immutable array of
 * MessageTemplateFolder. Equality and hashing go through a CollectionKey built from the folders,
 * and ordering through a comparable built by ToComparable. Both are built lazily, at most once per
 * instance, on first use. Because Folders never changes after construction, the cached key and
 * comparable stay valid for the whole life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public class MessageTemplatePath : IEquatable<MessageTemplatePath>, IComparable<MessageTemplatePath>, IComparable
    {
        /// <summary>
        /// Each name is trimmed before wrapping, so WithFolders(" A ", "B") gives folders "A" and
        /// "B"; a null name throws from Trim.
        /// </summary>
        public static MessageTemplatePath WithFolders(params string[] folderNames) =>
            new MessageTemplatePath(
                folderNames.ToImmutableArray(x => new MessageTemplateFolder(x.Trim()))
            );

        public MessageTemplatePath(ImmutableArray<MessageTemplateFolder> folders)
        {
            Folders = folders;

            // Not built until Equals or GetHashCode first reads _key.Value.
            _key =
                LazyHelper
                    .Create(
                        () => CollectionKey.Create(Folders)
                    );

            _comparable =
                LazyHelper
                    .Create(
                        () => Folders.ToComparable()
                    );
        }

        private readonly Lazy<CollectionKey<MessageTemplateFolder>> _key;
        private readonly Lazy<IComparable> _comparable;

        public ImmutableArray<MessageTemplateFolder> Folders { get; }

        /// <summary>
        /// One shared instance with no folders.
        /// </summary>
        public static MessageTemplatePath Empty { get; } = new MessageTemplatePath(ImmutableArray<MessageTemplateFolder>.Empty);

        /// <summary>
        /// Joins folder names with " &gt; ", so folders "A" and "B" display as "A &gt; B".
        /// </summary>
        public string GetDisplay() => string.Join(" > ", Folders.Select(x => x.Name));

        public bool Equals(MessageTemplatePath other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares the two cached keys, so equality depends only on the folder sequence as
            // CollectionKey sees it, not on which instance holds it.
            return _key.Value.EqualsSafe(other._key.Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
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

            return Equals((MessageTemplatePath)obj);
        }

        /// <summary>
        /// Uses the same key as Equals, so equal paths hash alike.
        /// </summary>
        public override int GetHashCode() => _key.Value.GetHashCode();

        public static bool operator ==(MessageTemplatePath left, MessageTemplatePath right) => Equals(left, right);
        public static bool operator !=(MessageTemplatePath left, MessageTemplatePath right) => !Equals(left, right);

        /// <summary>
        /// Delegates to the cached comparables; a null other passes null on to that comparison.
        /// </summary>
        public int CompareTo(MessageTemplatePath other) => _comparable.Value.CompareTo(other?._comparable.Value);

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return 1;
            }

            if (ReferenceEquals(this, obj))
            {
                return 0;
            }

            // Objects of another type throw here, while Equals(object) returns false for them.
            if (!(obj is MessageTemplatePath))
            {
                throw new ArgumentException($"Object must be of type {nameof(MessageTemplatePath)}");
            }

            return CompareTo((MessageTemplatePath)obj);
        }

        public static bool operator <(MessageTemplatePath left, MessageTemplatePath right) => Comparer<MessageTemplatePath>.Default.Compare(left, right) < 0;
        public static bool operator >(MessageTemplatePath left, MessageTemplatePath right) => Comparer<MessageTemplatePath>.Default.Compare(left, right) > 0;

        public static bool operator <=(MessageTemplatePath left, MessageTemplatePath right) => Comparer<MessageTemplatePath>.Default.Compare(left, right) <= 0;
        public static bool operator >=(MessageTemplatePath left, MessageTemplatePath right) => Comparer<MessageTemplatePath>.Default.Compare(left, right) >= 0;
    }
}
