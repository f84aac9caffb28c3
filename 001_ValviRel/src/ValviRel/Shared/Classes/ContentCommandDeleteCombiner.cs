using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Desktop.PublicDto;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Converts CreateItem followed by a DeleteItem into nothing at all ...
    /// </summary>
    public class ContentCommandDeleteCombiner<TBase, TCreate, TDelete> : ContentCommandCombiner
        where TBase : ContentCommandData
        where TCreate : TBase
        where TDelete : TBase
    {
        /// <summary>
        /// Lets a combiner group by a key other than ComparisonIdentityKey. A null function, or a
        /// null result, falls back to it.
        /// </summary>
        private readonly Func<TBase, string> _fnOverrideKey;

        public ContentCommandDeleteCombiner(Func<TBase, string> fnOverrideKey = null)
        {
            _fnOverrideKey = fnOverrideKey;
        }

        public override string GetKeyForType(ContentCommandData item)
        {
            var strongTyped = item as TBase;

            return strongTyped == null
                ? null
                : _fnOverrideKey?.Invoke(strongTyped) ?? strongTyped.ComparisonIdentityKey;
        }

        public override ImmutableArray<ItemIndex<ContentCommandData>> CombineOrderedCommands(ImmutableArray<ItemIndex<ContentCommandData>> matchedCommandIndexes)
        {
            // Only the last delete counts; every command before it is discarded.
            var delete = matchedCommandIndexes.LastOrDefault(x => x.Item is TDelete);
            if (delete == null)
            {
                return matchedCommandIndexes;
            }

            // This is the position within this array, not the command's original Index.
            var nxFromDeleteOn = matchedCommandIndexes.IndexOf(delete);

            var containsCreateBeforeDelete = matchedCommandIndexes.TakeWhile(x => x != delete).FirstOrDefault(x => x.Item is TCreate || x.Item is TDelete)?.Item is TCreate;

            // If the first Create or Delete in this segment is a Create, then the item did not exist
            // before it and everything up to the last delete will cancel out - so will be taken no...
            var nxFrom = containsCreateBeforeDelete
               ? nxFromDeleteOn + 1
               : nxFromDeleteOn;

            // Example: Create, Update, Delete gives nothing. Update, Delete, Update keeps the
            // Delete and the last Update.
            return matchedCommandIndexes
               .Skip(nxFrom)
               .ToImmutableArray();
        }
    }
}
