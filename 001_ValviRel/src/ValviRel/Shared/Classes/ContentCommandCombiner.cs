using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Desktop.PublicDto;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Base types for ContentCommandCombiners
    /// </summary>
    /// <remarks>
    /// Left non-generic because i need to hold various types of combiners in the execution logic
    /// </remarks>
    public abstract class ContentCommandCombiner
    {
        /// <summary>
        /// Key that this combiner checks exist on particular items
        /// to see if it should collapse them.
        /// </summary>
        public abstract string GetKeyForType(ContentCommandData item);

        /// <summary>
        /// Collapse commands down to less commands
        /// </summary>
        /// <remarks>
        /// Whilst the input array has an integer Tuple in the tuple type
        /// only the first one should output items in the same order (by OrderBy).
        ///  The second is just an identification of the original index.
        /// </remarks>
        public abstract ImmutableArray<ItemIndex<ContentCommandData>> CombineOrderedCommands(ImmutableArray<ItemIndex<ContentCommandData>> matchedCommandIndexes);
    }


    /// <summary>
    /// Checks based on each outer/inner comparing each possible pair for a collapse
    /// </summary>
    /// <remarks>
    /// Useful for scenarios where a class of commands can be collapsed in a 1:1 pairs into an alternative pair :)
    /// </remarks>
    public abstract class ContentCommandPairwiseCombiner : ContentCommandCombiner
    {
        /// <summary>
        /// Returns null when the pair cannot be combined.
        /// </summary>
        protected abstract CommandIndexPair _Combine(ContentCommandData previous, ContentCommandData next);

        /// <summary>
        /// Every pair is met twice in the loops, but the lower index always goes in as previous, so
        /// a combiner only ever sees commands in their original order. Cost is quadratic in the
        /// group size.
        /// </summary>
        public override ImmutableArray<ItemIndex<ContentCommandData>> CombineOrderedCommands(ImmutableArray<ItemIndex<ContentCommandData>> matchedCommandIndexes)
        {
            // if less than 2 then its not going to collapse anything so may as well not burn CPU doing the in-memory shuffling ...
            if (matchedCommandIndexes.Length <= 1)
            {
                return matchedCommandIndexes;
            }

            // Slots are keyed by original index; a null slot means that command has been dropped.
            var mapFinal = matchedCommandIndexes.ToDictionaryOnKey(x => x.Index, x => x.Item);

            var indexesOrdered = matchedCommandIndexes.ToImmutableArray(x => x.Index);
            // Brute force pairing of commands ...
            foreach (var nxOuter in indexesOrdered)
            {
                foreach (var nxInner in indexesOrdered.WhereNot(nxInner => nxInner == nxOuter))
                {
                    var outerAtIndex = mapFinal.TryGet(nxOuter, null);
                    if (outerAtIndex == null)
                    {
                        // If the outer is now null, it has been matched and completed, so can just exit the inner loop altogether ...
                        break;
                    }

                    var innerAtIndex = mapFinal.TryGet(nxInner, null);
                    if (innerAtIndex == null)
                    {
                        // An already-dropped inner command cannot pair again.
                        continue;
                    }

                    if (nxOuter < nxInner)
                    {
                        _CollapseCommands(mapFinal, outerAtIndex, innerAtIndex, nxOuter, nxInner);
                    }
                    else
                    {
                        _CollapseCommands(mapFinal, innerAtIndex, outerAtIndex, nxInner, nxOuter);
                    }
                }
            }

            // Dropped commands are removed, and the survivors come back in original index order.
            return mapFinal.Where(x => x.Value != null)
                .OrderBySafe(x => x.Key)
                .Select(x => ItemIndex.Create(x.Value, x.Key))
                .ToImmutableArray();
        }

        /// <summary>
        /// A null combine leaves both slots untouched. Otherwise both slots take what the pair
        /// holds, and a null side drops that command.
        /// </summary>
        private void _CollapseCommands(Dictionary<int, ContentCommandData> mapFinal, ContentCommandData previous, ContentCommandData next, int nxPrevious, int nxNext)
        {
            var combined = _Combine(previous, next);

            if (combined == null)
            {
                return;
            }

            mapFinal[nxPrevious] = combined.Previous;
            mapFinal[nxNext] = combined.Next;
        }
    }
}
