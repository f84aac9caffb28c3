using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Splits a person's display name ("Dr Jane Ann Smith") into its parts and initials.
    /// </summary>
    public static class PersonNameParser
    {
        private static readonly HashSet<string> _titles = new HashSet<string>(new[] { "mr", "mrs", "ms", "miss", "mx", "dr", "prof", "professor", "sir", "dame", "rev" });

        /// <summary>
        /// A leading title is taken apart; with one word left it is the first name, and the last of
        /// several is the last name. An empty name gives nulls.
        /// </summary>
        public static (string Title, string FirstName, string MiddleNames, string LastName) SplitName(string name)
        {
            var words = (name ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
            string title = null;
            if (words.Count > 1 && _titles.Contains(words[0].TrimEnd('.').ToLowerInvariant()))
            {
                title = words[0];
                words.RemoveAt(0);
            }
            return (title,
                words.FirstOrDefault(),
                words.Count > 2 ? string.Join(" ", words.Skip(1).Take(words.Count - 2)) : null,
                words.Count > 1 ? words.Last() : null);
        }

        /// <summary>
        /// "Dr Jane Ann Smith" gives "JS"; a single name gives one letter, no name an empty string.
        /// </summary>
        public static string SplitToFirstLastInitials(string fullName)
        {
            var (_, firstName, _, lastName) = SplitName(fullName);
            return AsInitials(new[] { firstName, lastName });
        }

        /// <summary>
        /// The upper-cased first letter of each non-empty name, in order.
        /// </summary>
        public static string AsInitials(IEnumerable<string> names) =>
            string.Concat(names.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => char.ToUpperInvariant(x.Trim()[0])));
    }
}
