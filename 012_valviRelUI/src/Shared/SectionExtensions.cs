/*
 * Compares two section arrays pairwise. Two sections match only if their Type values agree and
 * their typed equality then holds.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    public static class SectionExtensions
    {
        public static bool SectionsAreSame(this ImmutableArray<ISection> sections1, ImmutableArray<ISection> sections2)
        {
            return sections1.SequenceEqualsByFunction(sections2, (sec1, sec2) =>
            {
                // Checking Type first ensures that both sections are cast to the same class in
                // _EqualsType.
                if (sec1.Type != sec2.Type)
                {
                    return false;
                }

                switch (sec1.Type)
                {
                    case SectionType.Text:
                        return _EqualsType<TextSection>(sec1, sec2);
                    case SectionType.Tag:
                        return _EqualsType<TagSection>(sec1, sec2);
                    case SectionType.Markdown:
                        return _EqualsType<MarkdownSection>(sec1, sec2);
                    default:
                        // A SectionType with no case here throws rather than counting as unequal.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// The cast follows the Type value, so a section whose Type does not match its class throws
        /// InvalidCastException.
        /// </summary>
        private static bool _EqualsType<T>(ISection sec1, ISection sec2)
            where T : ISection<T> => ((T) sec1).EqualsSafe((T) sec2);
    }
}
