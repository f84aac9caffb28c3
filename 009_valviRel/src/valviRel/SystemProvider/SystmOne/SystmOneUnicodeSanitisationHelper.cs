using System.Collections.Generic;
using System.Text;

namespace valviRel.SystemProvider.SystmOne;

public static class SystmOneUnicodeSanitisationHelper
{
    /// <summary>
    /// Each entry maps one typographic or whitespace character to a single plain character, keeping
    /// one output character per input.
    /// </summary>
    private static readonly Dictionary<char, char> CharacterReplacementMap = new()
    {
        { '\u00A0', ' ' }, // no-break space
        { '’', '\'' },
        { '\t', ' ' },
        { '–', '-' }, // en dash
        { '—', '-' }, // em dash
        { '―', '-' }, // horizontal bar
        { '‘', '\'' }, // left single quotation mark
        { '“', '"' }, // left double quotation mark
        { '”', '"' }, // right double quotation mark
        { '\u202F', ' ' }, // narrow no-break space
        { '•', '-' }, // bullet point
        { '\uFEFF', ' ' }, // zero-width no-break space
    };

    /// <summary>
    /// These characters expand to several output characters, so the output can be longer than the
    /// input.
    /// </summary>
    private static readonly Dictionary<char, string> StringReplacementMap = new()
    {
        { '…', "..." }, // ellipsis
        { '‼', "!!" }, // double exclamation mark
    };

    private static readonly HashSet<char> DeletionSet =
    [
        '\u200B', // zero-width space
    ];

    /// <summary>
    /// Null and empty input are returned unchanged; otherwise deletion is checked first, then
    /// string expansion, then single-character replacement, and everything else is copied as is.
    /// </summary>
    public static string Sanitise(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        var result = new StringBuilder(input.Length);

        foreach (var character in input)
        {
            if (DeletionSet.Contains(character))
            {
                continue;
            }

            if (StringReplacementMap.TryGetValue(character, out var replacementString))
            {
                result.Append(replacementString);
            }
            else if (CharacterReplacementMap.TryGetValue(character, out var replacementChar))
            {
                result.Append(replacementChar);
            }
            else
            {
                result.Append(character);
            }
        }

        return result.ToString();
    }
}
