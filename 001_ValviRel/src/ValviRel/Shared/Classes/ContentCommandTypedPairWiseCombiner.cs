/*
 * Applies a supplied collapse function to a pair of commands only when the earlier one is TPrev
 * and the later one is TNext.
 */
using System;
using Valvirel.Desktop.PublicDto;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Provides strong typed checking in comparisons within pairwise combiner base
    /// </summary>
    public class ContentCommandTypedPairWiseCombiner<TBase, TPrev, TNext> : ContentCommandPairwiseCombiner
        where TBase : ContentCommandData
        where TPrev : TBase
        where TNext : TBase
    {
        private readonly Func<TPrev, TNext, CommandIndexPair> _fnCollapse;

        public ContentCommandTypedPairWiseCombiner(Func<TPrev, TNext, CommandIndexPair> fnCollapse)
        {
            _fnCollapse = fnCollapse;
        }

        public override string GetKeyForType(ContentCommandData item)
        {
            var strongTyped = item as TBase;

            // The key covers every TBase command, not just TPrev or TNext, so related commands in
            // between stay in the same group.
            return strongTyped?.ComparisonIdentityKey;
        }

        protected override CommandIndexPair _Combine(ContentCommandData previous, ContentCommandData next)
        {
            var strongTypedPrevious = previous as TPrev;
            var strongTypedNext = next as TNext;

            // Order matters: a TNext before a TPrev returns null and leaves both commands
            // unchanged.
            return strongTypedPrevious == null || strongTypedNext == null
                ? null
                : _fnCollapse(strongTypedPrevious, strongTypedNext);
        }
    }
}
