/*
 * Lists the reason strings that a content load created, edited and deleted, and AnyChange reports
 * whether any of the three lists has entries.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class LoadedContentChange
    {
        public LoadedContentChange(ImmutableArray<string> createdReasons, ImmutableArray<string> editedReasons, ImmutableArray<string> deletedReasons)
        {
            CreatedReasons = createdReasons;
            EditedReasons = editedReasons;
            DeletedReasons = deletedReasons;
        }

        public ImmutableArray<string> CreatedReasons { get; }
        public ImmutableArray<string> EditedReasons { get; }
        public ImmutableArray<string> DeletedReasons { get; }

        /// <summary>
        /// True when at least one of the three lists is non-empty; NoChange, which has three empty
        /// lists, gives false.
        /// </summary>
        public bool AnyChange => CreatedReasons.Any() || EditedReasons.Any() || DeletedReasons.Any();

        public static LoadedContentChange NoChange { get; } = new LoadedContentChange(ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty);
    }
}
