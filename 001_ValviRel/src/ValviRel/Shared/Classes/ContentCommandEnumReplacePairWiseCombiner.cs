/*
 * The collapsible update commands keep only the latest of any two commands that have the same
 * command type and identity key. Creates and deletes are left for other combiners.
 */
using System;
using Valvirel.Desktop.PublicDto;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Checks for commands that can be replaced with last-received version
    /// </summary>
    public class ContentCommandEnumReplacePairWiseCombiner : ContentCommandPairwiseCombiner
    {
        /// <summary>
        /// A null key keeps non-collapsible commands out of this combiner's grouping. A command
        /// type of None, or an unknown one, throws through the switch below.
        /// </summary>
        public override string GetKeyForType(ContentCommandData item)
        {
            if (!_TypeCanBeCollapsedToLatest(item.CommandType))
            {
                return null;
            }

            return item.ComparisonIdentityKey;
        }

        protected override CommandIndexPair _Combine(ContentCommandData previous, ContentCommandData next)
        {
            // The base pairwise combiner passes the lower-indexed command as previous. A match
            // keeps the later command, and a null result leaves both commands in place.
            return CanReplace(previous, next) ? CommandIndexPair.WithNext(next) : null;
        }

        /// <summary>
        /// The command types are already equal at the last check, so testing next's type also
        /// covers previous. For example, two UpdateTitle commands with the same key can be
        /// replaced, but an UpdateTitle and an UpdateVisible cannot.
        /// </summary>
        public static bool CanReplace(ContentCommandData previous, ContentCommandData next)
            => previous.CommandType == next.CommandType
               && previous.ComparisonIdentityKey == next.ComparisonIdentityKey
               && _TypeCanBeCollapsedToLatest(next.CommandType);

        /// <summary>
        /// Some types (particularly Creates and deletes) cannot be collapsed to the latest reliably
        /// </summary>
        private static bool _TypeCanBeCollapsedToLatest(ContentCommandType type)
        {
            switch (type)
            {
                case ContentCommandType.CreateItem:
                case ContentCommandType.DeleteItem:
                case ContentCommandType.CreateDetail:
                case ContentCommandType.DeleteDetail:
                case ContentCommandType.CreateEntityDetail:
                case ContentCommandType.DeleteEntityDetail:
                case ContentCommandType.CreateEntity:
                case ContentCommandType.DeleteEntity:
                    return false;
                case ContentCommandType.UpdateTitle:
                case ContentCommandType.UpdateVisible:
                case ContentCommandType.UpdateSearchTerms:
                case ContentCommandType.SetParentReasonData:
                case ContentCommandType.UpdateDetailTitle:
                case ContentCommandType.UpdateDetailBody:
                case ContentCommandType.SetEntityMappings:
                case ContentCommandType.UpdateCommentEntityDetail:
                    //Can be collapsed to latest:
                case ContentCommandType.UpdateEntityName:
                case ContentCommandType.UpdateEntityType:
                    return true;
                case ContentCommandType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
