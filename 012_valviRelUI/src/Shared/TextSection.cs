/*
 * A run of text with style flags. Null text becomes empty, and equality covers the type, style and
 * text. Newline builds a fresh CRLF section on each access.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    [DebuggerDisplay("{Text}")]
    public class TextSection : ISection<TextSection>
    {
        public bool Equals(TextSection other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The style flags are compared as a whole value, so Bold differs from Bold |
            // Underline.
            return Type == other.Type && Style == other.Style && Text == other.Text;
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

            return Equals((TextSection)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (int)Style;
                // Text is never null because of the constructor, so no null guard is needed here.
                hashCode = (hashCode * 397) ^ Text.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(TextSection left, TextSection right) => Equals(left, right);
        public static bool operator !=(TextSection left, TextSection right) => !Equals(left, right);

        public static TextSection Newline => new TextSection("\r\n", StyleFlags.None);

        public SectionType Type { get; } = SectionType.Text;

        public TextSection(string text, StyleFlags style = StyleFlags.None)
        {
            // Mapping null to empty lets the hash, equality and HasAnyContent use Text without
            // null checks.
            Text = text ?? string.Empty;
            Style = style;
        }

        public StyleFlags Style { get; }
        public string Text { get; }

        /// <summary>
        /// Values combine bitwise: Bold | Underline is 3.
        /// </summary>
        [Flags]
        public enum StyleFlags
        {
            None = 0,
            Bold = 1,
            Underline = 2
        }
    }
}
