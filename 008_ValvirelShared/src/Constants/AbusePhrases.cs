/*
 * Holds a fixed, immutable set of lowercase offensive words and phrases for matching text against.
 * Lookups use the default case-sensitive comparer, so a caller must lowercase input before
 * checking it.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.Constants
{
    public static class AbusePhrases
    {
        /// <summary>
        /// Built once when the type initialises and never changes afterwards. Some entries contain
        /// a space, so they match only when a whole two-word phrase is tested.
        /// </summary>
        public static readonly ImmutableHashSet<string> BadPhrasesLower = ImmutableHashSet.Create(
            "arse",
            "ass hole",
            "assfucker",
            "asshole",
            "assshole",
            "bastard",
            "bitch",
            "bloody hell",
            "boong",
            "cockfucker",
            "cocksuck",
            "cocksucker",
            "coonnass",
            "cunt",
            "cyberfuck",
            "faggot",
            "fuck",
            "fucker",
            "fuckass",
            "fuckhole",
            "god damn",
            "hard core",
            "hardcore",
            "homoerotic",
            "motherfuck",
            "motherfucker",
            "nigger",
            "penisfucker",
            "piss",
            "sadist",
            "sexy",
            "slut",
            "tits",
            "wank",
            "wanker",
            "whore");
    }
}
