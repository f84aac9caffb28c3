/*
 * Wraps a folder name as a value object: two folders are equal when their Name strings are equal
 * ordinally, and they sort by ordinal comparison of Name, so equality and ordering agree.
 */
using System;
using System.Collections.Generic;

namespace valviRel.Shared.Classes
{
    public class MessageTemplateFolder : IEquatable<MessageTemplateFolder>, IComparable, IComparable<MessageTemplateFolder>
    {
        public MessageTemplateFolder(string name) => Name = name;

        public string Name { get; }

        /// <summary>
        /// string.Equals on two strings is ordinal and case-sensitive, so "Inbox" and "inbox" are
        /// different folders, while two null names count as equal.
        /// </summary>
        public bool Equals(MessageTemplateFolder other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Name, other.Name);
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

            // Requires the exact same runtime type, so through this overload an instance of a
            // derived type never equals a base instance, even with the same Name.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MessageTemplateFolder)obj);
        }

        /// <summary>
        /// Null names hash to 0, which keeps the hash consistent with Equals treating two null
        /// names as equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
            {
                return 0;
            }

            return Name.GetHashCode();
        }

        /// <summary>
        /// Static object.Equals gives true for two nulls and false for one null; otherwise it calls
        /// the Equals(object) override.
        /// </summary>
        public static bool operator ==(MessageTemplateFolder left, MessageTemplateFolder right) => Equals(left, right);
        public static bool operator !=(MessageTemplateFolder left, MessageTemplateFolder right) => !Equals(left, right);

        public int CompareTo(MessageTemplateFolder other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            // A null other sorts before any folder.
            if (ReferenceEquals(other, null))
            {
                return 1;
            }

            // Ordinal comparison goes by character code, so "B" (66) sorts before "a" (97).
            return string.Compare(Name, other.Name, StringComparison.Ordinal);
        }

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

            // Unlike Equals(object), which returns false for another type, this throws.
            if (!(obj is MessageTemplateFolder))
            {
                throw new ArgumentException($"Object must be of type {nameof(MessageTemplateFolder)}");
            }

            return CompareTo((MessageTemplateFolder)obj);
        }

        /// <summary>
        /// Comparer&lt;T&gt;.Default orders null before any instance and treats two nulls as equal
        /// before calling CompareTo, so these operators accept null operands.
        /// </summary>
        public static bool operator <(MessageTemplateFolder left, MessageTemplateFolder right) => Comparer<MessageTemplateFolder>.Default.Compare(left, right) < 0;
        public static bool operator >(MessageTemplateFolder left, MessageTemplateFolder right) => Comparer<MessageTemplateFolder>.Default.Compare(left, right) > 0;

        public static bool operator <=(MessageTemplateFolder left, MessageTemplateFolder right) => Comparer<MessageTemplateFolder>.Default.Compare(left, right) <= 0;
        public static bool operator >=(MessageTemplateFolder left, MessageTemplateFolder right) => Comparer<MessageTemplateFolder>.Default.Compare(left, right) >= 0;
    }
}
