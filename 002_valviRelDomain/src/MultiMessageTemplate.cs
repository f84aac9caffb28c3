/*
 * Groups an ordered list of scheduled message templates under one title, set of codes, source and
 * folder path. Instances come from CreateMultiMessageTemplate, which rejects an empty or default
 * list, or from the static CustomTemplate, which holds one empty scheduled message. TemplateType
 * reports multi-message only when there is more than one entry. AreSameContent compares every
 * field, then each scheduled template pairwise in order.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class MultiMessageTemplate : MessageTemplateBase
    {
        /// <summary>
        /// Built once per process with a fresh random Id. Its single entry comes from
        /// ScheduledMessageTemplate.EmptyTemplate with order 0.
        /// </summary>
        public static MultiMessageTemplate CustomTemplate { get; } = new MultiMessageTemplate(
            Guid.NewGuid().ToString(),
            title: "No template",
            ImmutableArray<MedicalCodeIdentity>.Empty,
            MessageTemplateSource.ValviRel,
            new MessageTemplatePath(ImmutableArray<MessageTemplateFolder>.Empty),
            ImmutableArray.Create(ScheduledMessageTemplate.EmptyTemplate(0)));

        /// <summary>
        /// Validating factory: a template needs at least one scheduled message.
        /// </summary>
        public static WrappedResult<MultiMessageTemplate> CreateMultiMessageTemplate(
            string id,
            string title,
            ImmutableArray<MedicalCodeIdentity> codes,
            MessageTemplateSource source,
            MessageTemplatePath path,
            ImmutableArray<ScheduledMessageTemplate> messageTemplates)
        {
            // IsDefaultOrEmpty catches both an uninitialised array and a zero-length one. Title,
            // codes and path are not checked.
            return messageTemplates.IsDefaultOrEmpty
                ? WrappedResult.Fail<MultiMessageTemplate>("Expected at least one scheduled message template.")
                : WrappedResult.Create(new MultiMessageTemplate(id, title, codes, source, path, messageTemplates));
        }

        private MultiMessageTemplate(
            string id,
            string title,
            ImmutableArray<MedicalCodeIdentity> codes,
            MessageTemplateSource source,
            MessageTemplatePath path,
            ImmutableArray<ScheduledMessageTemplate> messageTemplates
        )
        {
            Id = id;
            Title = title;
            Codes = codes;
            Source = source;
            Path = path;
            MessageTemplates = messageTemplates;
        }

        public string Id { get; }

        public override string Title { get; }

        public override ImmutableArray<MedicalCodeIdentity> Codes { get; }

        public MessageTemplateSource Source { get; }

        public MessageTemplateType TemplateType
        {
            get
            {
                // One entry counts as a single message. For example, a list of 1 gives
                // SingleMessage and a list of 2 gives MultiMessage.
                if (MessageTemplates.Length > 1)
                {
                    return MessageTemplateType.MultiMessage;
                }

                return MessageTemplateType.SingleMessage;
            }
        }

        public MessageTemplatePath Path { get; }

        public ImmutableArray<ScheduledMessageTemplate> MessageTemplates { get; }

        protected override string TypeDescription => $"MultiMessageTemplate - {Source.GetDescription()}";

        public bool AreSameContent(MultiMessageTemplate other)
        {
            return other != null &&
                   Id == other.Id &&
                   Title == other.Title &&
                   _AreCodesSame(other.Codes) &&
                   Source == other.Source &&
                   Path.EqualsSafe(other.Path) &&
                   _AreMessageTemplatesSame(other.MessageTemplates);
        }

        private bool _AreCodesSame(ImmutableArray<MedicalCodeIdentity> other)
        {
            return Codes.SequenceEqualsByFunction(other, ValueExtensions.EqualsSafe);
        }

        private bool _AreMessageTemplatesSame(ImmutableArray<ScheduledMessageTemplate> other)
        {
            // Zip stops at the shorter list, so without this length check a list would match any
            // longer list it is a prefix of.
            if (MessageTemplates.Length != other.Length)
            {
                return false;
            }

            // Entries are compared by position, so reordering breaks equality. Each
            // ScheduledMessageTemplate.AreSameContent includes that template's random Id, so two
            // separately built lists with identical text still differ.
            var areTemplatesSame = MessageTemplates
                .Zip(other, (x, y) => x.AreSameContent(y))
                .All(x => x);

            return areTemplatesSame;
        }
    }
}
