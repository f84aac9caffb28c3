/*
 * Defines the base for commands that turn one ContentModel into the next, plus a table from
 * ContentCommandType to the concrete command class. Each subclass reports its type, a key used to
 * compare commands, the result of applying itself to a model, and a description of the change; the
 * description helper wraps the before and after text into arrays. CommandIndexPair holds an
 * optional previous and next command.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    /*
     * Changes a content model
     */ 
    public abstract class ContentCommandData
    {
        public abstract ContentCommandType CommandType { get; }
        /// <summary>
        /// Subclasses derive it from their target: the item Id, the entity Id, item and entity
        /// combined, or an empty string for the bulk mappings command.
        /// </summary>
        public abstract string ComparisonIdentityKey { get; }
        /// <summary>
        /// Implementations return a result built from Fail, NoChange or Success, each given this
        /// command and the input model; a change comes back as the model returned by WithEntries or
        /// WithMappings.
        /// </summary>
        public abstract ContentCommandProcessResult AdvanceModel(ContentModel model);
        public abstract ContentCommandDescription DescribeCommand(ContentModel model);
        
        /// <summary>
        /// Looks the type up in _mapTypes with the TryGet extension; SetDecisionSupportData has no
        /// entry in the table.
        /// </summary>
        public static Type GetTypeFor(ContentCommandType type)
        {
            return _mapTypes.TryGet(type);
        }

        protected static ContentCommandDescription _CreateCommandDescription(string description, string original, string updated)
        {
            // Each side becomes an empty array when IsNullEmptyOrWhiteSpace reports true for its
            // text, otherwise a one-element array; for example original null and updated "Hi" give
            // [] and ["Hi"].
            ImmutableArray<string> originalData = (original.IsNullEmptyOrWhiteSpace()) ? ImmutableArray<string>.Empty : ImmutableArray.Create(original);
            ImmutableArray<string> updatedData = (updated.IsNullEmptyOrWhiteSpace()) ? ImmutableArray<string>.Empty : ImmutableArray.Create(updated);

            return new ContentCommandDescription(description, originalData, updatedData);
        }

        /// <summary>
        /// Eighteen command types map to their classes; ImmutableDictionary.Add throws on a
        /// repeated key, so listing one type twice would fail while the class is first initialised.
        /// </summary>
        private static readonly ImmutableDictionary<ContentCommandType, Type> _mapTypes =
            ImmutableDictionary<ContentCommandType, Type>.Empty
                .Add(ContentCommandType.CreateItem, typeof(CreateItemContentCommand))
                .Add(ContentCommandType.DeleteItem, typeof(DeleteItemContentCommand))
                .Add(ContentCommandType.UpdateTitle, typeof(UpdateTitleContentCommand))
                .Add(ContentCommandType.UpdateVisible, typeof(UpdateVisibleContentCommand))
                .Add(ContentCommandType.UpdateSearchTerms, typeof(UpdateSearchTermsContentCommand))
                .Add(ContentCommandType.SetParentReasonData, typeof(SetParentReasonDataContentCommand))
                .Add(ContentCommandType.CreateDetail, typeof(CreateItemDetailContentCommand))
                .Add(ContentCommandType.DeleteDetail, typeof(DeleteItemDetailContentCommand))
                .Add(ContentCommandType.UpdateDetailTitle, typeof(UpdateTitleItemDetailContentCommand))
                .Add(ContentCommandType.UpdateDetailBody, typeof(UpdateBodyItemDetailContentCommand))
                .Add(ContentCommandType.SetEntityMappings, typeof(SetEntityMappingsContentCommand))
                .Add(ContentCommandType.CreateEntityDetail, typeof(CreateEntityDetailContentCommand))
                .Add(ContentCommandType.DeleteEntityDetail, typeof(DeleteEntityDetailContentCommand))
                .Add(ContentCommandType.UpdateCommentEntityDetail, typeof(UpdateCommentEntityDetailContentCommand))
                .Add(ContentCommandType.CreateEntity, typeof(CreateEntityContentCommand))
                .Add(ContentCommandType.DeleteEntity, typeof(DeleteEntityContentCommand))
                .Add(ContentCommandType.UpdateEntityName, typeof(UpdateEntityNameContentCommand))
                .Add(ContentCommandType.UpdateEntityType, typeof(UpdateEntityTypeContentCommand))
            ;
        
    }

    /// <summary>
    /// The constructor is private, so instances come only from None, WithPrevious, WithNext and
    /// Both.
    /// </summary>
    public class CommandIndexPair
    {
        private CommandIndexPair(ContentCommandData previous, ContentCommandData next)
        {
            Previous = previous;
            Next = next;
        }

        public ContentCommandData Previous { get; }
        public ContentCommandData Next { get; }
        /// <summary>
        /// One shared instance with both sides null, created once with the class.
        /// </summary>
        public static CommandIndexPair None { get; } = new CommandIndexPair(null, null);

        public static CommandIndexPair WithPrevious(ContentCommandData previous)
        {
            return new CommandIndexPair(previous, null);
        }

        public static CommandIndexPair WithNext(ContentCommandData next)
        {
            return new CommandIndexPair(null, next);
        }

        public static CommandIndexPair Both(ContentCommandData previous, ContentCommandData next)
        {
            return new CommandIndexPair(previous, next);
        }
    }
}
