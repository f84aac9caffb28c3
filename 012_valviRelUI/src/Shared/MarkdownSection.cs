/*
 * Wraps a markdown string that is not null, empty or whitespace as a section, with equality and
 * hashing based only on that text. CreateOrNull is the way in from outside, since the constructor
 * is private and throws on blank input. Divider builds a fresh "---" section on each access.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    [DebuggerDisplay("{Markdown}")]
    public class MarkdownSection : ISection<MarkdownSection>
    {
        /// <summary>
        /// Returns null instead of throwing for blank input, so callers must handle a null section.
        /// </summary>
        public static MarkdownSection CreateOrNull(string markdown)
        {
            if(!markdown.IsNullEmptyOrWhiteSpace())
            {
                return new MarkdownSection(markdown);
            }

            return null;
        }

        private MarkdownSection(string markdown)
        {
            // Whitespace-only text is rejected as well, so Markdown is never null and GetHashCode
            // can call it without a null check.
            if (markdown.IsNullEmptyOrWhiteSpace()) throw new ArgumentNullException(nameof(markdown));
            Markdown = markdown;
        }

        public bool Equals(MarkdownSection other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Markdown == other.Markdown;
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

            // The exact runtime types must match, so a derived instance never equals a base
            // instance even with the same text.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MarkdownSection)obj);
        }

        /// <summary>
        /// Each access allocates a new instance, so two dividers compare equal with == but are not
        /// the same reference.
        /// </summary>
        public static MarkdownSection Divider => new MarkdownSection("---");

        public override int GetHashCode()
        {
            return Markdown.GetHashCode();
        }

        /// <summary>
        /// Goes through static object.Equals, so two nulls are equal and a null never equals an
        /// instance.
        /// </summary>
        public static bool operator ==(MarkdownSection left, MarkdownSection right) => Equals(left, right);
        public static bool operator !=(MarkdownSection left, MarkdownSection right) => !Equals(left, right);

        public string Markdown { get; }

        public SectionType Type => SectionType.Markdown;
    }
}
