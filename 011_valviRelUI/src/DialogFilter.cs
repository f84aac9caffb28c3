/*
 * Describes one file-type filter for a file dialog. The constructor validates the label and the
 * wildcard patterns, using fallbacks when they are missing or invalid. ToString renders the filter
 * in the "Label (patterns)|patterns" form.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.UI
{
    public class DialogFilter
    {
        public string Label { get; }
        public ImmutableArray<string> Extensions { get; }
        /// <summary>
        /// IsMatch searches anywhere in the string for a "*" followed by zero or more dots, so
        /// "*.txt" and "*" pass and "txt" is rejected.
        /// </summary>
        private readonly Regex _extensionFormat = new Regex(@"\*\.*", RegexOptions.Compiled);

        public DialogFilter(string label, ImmutableArray<string> extensions)
        {
            if (label == null)
            {
                Log.Error("Missing DialogFilter label");
                Label = string.Empty;
            }
            else
            {
                Label = label;
            }

            // Only entries that pass the regex are kept, and if none do, the filter falls back to
            // "*.*" so it is never empty.
            Extensions = extensions.FilterToImmutableArray(x => _extensionFormat.IsMatch(x));
            if (Extensions.Length == 0)
            {
                Log.Error("No valid extensions found", extensions);
                Extensions = ImmutableArray.Create("*.*");
            }
        }

        /// <summary>
        /// For label "Images" with "*.png" and "*.jpg", this yields "Images
        /// (*.png;*.jpg)|*.png;*.jpg".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var concatenatedExtensions = string.Join(";", Extensions);

            builder.Append(Label);
            builder.Append(" (");
            builder.Append(concatenatedExtensions);
            builder.Append(")|");
            builder.Append(concatenatedExtensions);

            return builder.ToString();
        }
    }
}
