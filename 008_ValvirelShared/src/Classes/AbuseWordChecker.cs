/*
 * Finds listed abuse phrases in a message as whole words. The message is reduced to lower-case
 * letter-only words separated by single spaces, and each phrase is searched for with a space on
 * each side. Any word taken from the excluded names is first removed from the phrase list. Returns
 * null when nothing is found, otherwise the found phrases joined into one string.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using Valvirel.Library.Extensions;
using valviRel.Shared.Constants;
using JetBrains.Annotations;

namespace valviRel.Shared.Classes
{
    public class AbuseWordChecker
    {
        public static string DoesMessageContainAbuse(string message, ImmutableArray<string> excludeNames)
        {
            if (string.IsNullOrEmpty(message))
                return null;

            var phrasesToCheckFor = AbusePhrases.BadPhrasesLower
                .Except(excludeNames.SelectMany(x => x?.SplitOnWhitespace() ?? new string[0])
                    .WhereNot(x => x.IsNullEmptyOrWhiteSpace())
                    .Select(x => x.ToLower()));

            var notCharactersRegex = new Regex(@"[^A-Za-z]+");
            var sanitisedMessage =
                notCharactersRegex.Replace(message, " ").Split(' ')
                    .WhereNot(x => x.IsNullEmptyOrWhiteSpace())
                    .Select(x => x.ToLower())
                    .ToJoinedWithSpace();

            // Padding both ends lets the first and last words match too: "Hi, you!" becomes " hi
            // you ", so a phrase "you" matches there but never inside "your".
            var sanitisedSearchMessage = $" {sanitisedMessage} ";

            var abusePhrasesFound = phrasesToCheckFor
                .OrderBySafe()
                .FilterToImmutableArray(ap => sanitisedSearchMessage.ContainsSafe($" {ap} "));

            if (!abusePhrasesFound.Any())
                return null;

            return abusePhrasesFound.ToCommaSeperated();
        }

        [CanBeNull]
        public static string HasAbuseWord(string message)
        {
            return DoesMessageContainAbuse(message, ImmutableArray.Create<string>());
        }
    }
}
