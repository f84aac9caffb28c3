/*
 * Turns edits to reasons for calling, their detail sections and their entities into content
 * command objects, and queues each one on an IReceptionStreamContentService through its AddCommand
 * method; none of these methods changes data itself. Every public method goes through _AddCommand,
 * which passes processEagerly as false unless a caller says otherwise. Only DeleteReason and the
 * commands queued by ChangeEntityAssociation that clear or create a detail set the flag to true.
 * Composite edits such as SwitchEntityDetailEntity and _SetEntityDetailContent queue a delete
 * before a create for the same reason, so the order of queued commands matters.
 * ChangeEntityAssociation is the only method that reads the service's current content before
 * queuing anything.
 */
using valviRel.ServiceLayer.Interfaces;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
   public static class ContentServiceExtensions
    {
        public static void DeleteReason(this IReceptionStreamContentService service, IReasonForCalling reason)
        {
            // This delete is flagged for eager processing, unlike the title, visibility and
            // search-term edits below, which use the default of false.
            _AddCommand(
                service,
                new DeleteItemContentCommand(reason.Id),
                true);
        }

        public static void EditReasonTitle(this IReceptionStreamContentService service, IReasonForCalling reason, string reasonTitle)
        {
            _AddCommand(
                service,
                new UpdateTitleContentCommand(reason.Id, reasonTitle));
        }

        public static void EditReasonVisibility(this IReceptionStreamContentService service, IReasonForCalling reason, bool isVisible)
        {
            _AddCommand(
                service,
                new UpdateVisibleContentCommand(reason.Id, isVisible));
        }

        public static void EditReasonSearchTerms(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            ImmutableArray<string> searchTerms)
        {
            _AddCommand(
                service,
                new UpdateSearchTermsContentCommand(reason.Id, searchTerms));
        }

        public static void CreateDetailSection(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string detailId,
            string title)
        {
            _AddCommand(
                service,
                new CreateItemDetailContentCommand(reason.Id, detailId, title));
        }

        public static void EditDetailBody(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string detailId,
            ImmutableArray<string> body)
        {
            _AddCommand(
                service,
                new UpdateBodyItemDetailContentCommand(reason.Id, detailId, body));
        }

        public static void CreateEntityDetail(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId,
            bool canBeUsed,
            ImmutableArray<string> comments)
        {
            _AddCommand(
                service,
                new CreateEntityDetailContentCommand(reason.Id, entityId, canBeUsed, comments));
        }

        public static void DeleteEntityDetail(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId)
        {
            _AddCommand(
                service,
                new DeleteEntityDetailContentCommand(reason.Id, entityId));
        }

        public static void SwitchEntityDetailEntity(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId,
            string newEntityId,
            bool canBeUsed,
            ImmutableArray<string> comments)
        {
            // The entity is swapped by queuing a delete for the old id and then a create for the
            // new id, both without eager processing. Nothing is carried over from the old detail,
            // so the caller must supply canBeUsed and comments for the new one. If both ids are
            // equal, the same detail is deleted and then recreated.
            DeleteEntityDetail(service, reason, entityId);

            CreateEntityDetail(service, reason, newEntityId, canBeUsed, comments);
        }

        public static void UpdateEntityDetailComment(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId,
            ImmutableArray<string> comments)
        {
            _AddCommand(
                service,
                new UpdateCommentEntityDetailContentCommand(reason.Id, entityId, comments));
        }

        public static void CreateEntity(this IReceptionStreamContentService service,
            string entityId,
            ContentEntityType type,
            string name)
        {
            // A null name is stored as an empty string here, whereas UpdateEntityName passes its
            // name through unchanged.
            _AddCommand(
                service,
                new CreateEntityContentCommand(entityId, type, name ?? string.Empty));
        }

        public static void DeleteEntity(this IReceptionStreamContentService service, string entityId)
        {
            _AddCommand(
                service,
                new DeleteEntityContentCommand(entityId));
        }

        public static void UpdateEntityType(this IReceptionStreamContentService service,
            string entityId,
            ContentEntityType type)
        {
            _AddCommand(
                service,
                new UpdateEntityTypeContentCommand(entityId, type));
        }

        public static void UpdateEntityName(this IReceptionStreamContentService service,
            string entityId,
            string name)
        {
            _AddCommand(
                service,
                new UpdateEntityNameContentCommand(entityId, name));
        }

        /// <summary>
        /// Sets an entity's association with a reason from a three-state check. None removes the
        /// entity detail, On creates one that can be used, and Off creates one that cannot. The
        /// checks below treat On as matching Appropriate and Off as matching NotAppropriate. A
        /// request that would change nothing is logged as an error and queues no command.
        /// </summary>
        public static void ChangeEntityAssociation(this IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId,
            CheckedType checkedType)
        {
            var reasonForCalling = service.GetReasonForCalling(reason);

            // Finds the first section whose EntityData holds this entity and takes that section's
            // Type. The result is null when the service returns no reason, or when no section
            // lists the entity.
            var type = reasonForCalling
                ?.Sections.SelectPairwiseChildren(x => x.EntityData).FirstOrDefault(x => x.Child.EntityId == entityId)
                ?.Parent.Type;

            switch (checkedType)
            {
                case CheckedType.None:
                    // With no current association there is no detail to delete, so nothing is
                    // queued.
                    if (!type.HasValue)
                    {
                        Log.Error($"Attempted to clear entity for {reason.Reason} - not set");
                        return;
                    }

                    _AddCommand(
                        service,
                        new DeleteEntityDetailContentCommand(reason.Id, entityId),
                        true);
                    break;
                case CheckedType.On:
                    if (type == ReasonInfoType.Appropriate)
                    {
                        Log.Error($"Attempted to mark appropriate for {reason.Reason} - already set");
                        return;
                    }

                    // Reached when the entity is unassociated or NotAppropriate. For example, a
                    // NotAppropriate entity gives a delete followed by a create with canBeUsed
                    // true, while an unassociated one gives only the create.
                    _SetEntityDetailContent(service, reason, entityId, type, true);
                    break;
                case CheckedType.Off:
                    if (type == ReasonInfoType.NotAppropriate)
                    {
                        Log.Error($"Attempted to mark NotAppropriate entity for {reason.Reason} - already set");
                        return;
                    }

                    _SetEntityDetailContent(service, reason, entityId, type, false);
                    break;
                default:
                    // Any value outside the three CheckedType cases throws.
                    throw new System.ArgumentOutOfRangeException(nameof(checkedType), checkedType, null);
            }
        }

        /// <summary>
        /// Replaces any current detail for the entity. The delete is queued only when existing has
        /// a value, and the create is always queued after it. The new detail always starts with
        /// empty comments, so comments on a replaced detail are not kept. Only the create is
        /// flagged for eager processing.
        /// </summary>
        private static void _SetEntityDetailContent(IReceptionStreamContentService service,
            IReasonForCalling reason,
            string entityId,
            ReasonInfoType? existing,
            bool canBeUsed)
        {
            if (existing.HasValue)
            {
                _AddCommand(
                    service,
                    new DeleteEntityDetailContentCommand(reason.Id, entityId));
            }

            _AddCommand(
                service,
                new CreateEntityDetailContentCommand(reason.Id,
                    entityId,
                    canBeUsed,
                    ImmutableArray<string>.Empty),
                true);
        }

        private static void _AddCommand(
            IReceptionStreamContentService service,
            ContentCommandData command,
            bool processEagerly = false)
        {
            // Every command reaches the service through this call; callers that omit the flag get
            // false.
            service.AddCommand(command, processEagerly);
        }
    }
}
