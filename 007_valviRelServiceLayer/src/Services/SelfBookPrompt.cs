/*
 * Returns the first trigger word found anywhere in the text, ignoring case, or null. For example,
 * "Rebooking" gives "book".
 */
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Services;

public static class SelfBookPrompt
{
    private static readonly ImmutableArray<string> _selfBookTriggerWords = ImmutableArray.Create("book");
    public static string FirstKeywordOrNull(string s) => _selfBookTriggerWords.FirstOrDefault((w) => s.ToLowerInvariant().Contains(w));
}
