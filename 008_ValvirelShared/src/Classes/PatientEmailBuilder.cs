using System;
using System.Linq;

namespace valviRel.Shared.Classes
{
    public static class PatientEmailBuilder
    {
        /// <summary>
        /// A patient e-mail opens with a header section ended by a blank line; this drops that
        /// section and the blank line. Lines with no blank line among them are returned unchanged.
        /// </summary>
        public static string[] WithRemovedEmailHeader(string[] lines)
        {
            var firstBlank = Array.FindIndex(lines, string.IsNullOrWhiteSpace);
            return firstBlank < 0 ? lines : lines.Skip(firstBlank + 1).ToArray();
        }
    }
}
