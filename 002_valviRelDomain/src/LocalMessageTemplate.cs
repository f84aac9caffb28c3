/*
 * Provides the built-in local templates: one instance for each LocalMessageTemplateType value
 * except None, all created once in the static All list. The enum declares only NoTemplate, which
 * is also exposed as NoTemplate. Each instance gets a fresh random Id and has a single-newline
 * body, no codes, no attachments and an empty path. It renders through
 * MessageRenderer.RenderLocalTemplate, which for NoTemplate yields the patient greeting with an
 * empty section below it.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class LocalMessageTemplate : MessageTemplateBase, IMessageTemplate
    {
        public enum LocalMessageTemplateType
        {
            None,
            /// <summary>
            /// This description is the text the Title property shows.
            /// </summary>
            [EnumDescription(description: "No template")]
            NoTemplate
        }

        private LocalMessageTemplate(LocalMessageTemplateType type)
        {
            Type = type;
            // Ids are generated when the static list is first built, so they differ from one
            // process run to the next.
            Id = Guid.NewGuid().ToString();
        }

        public static ImmutableArray<LocalMessageTemplate> All { get; } = EnumExtensions
            .GetValuesExcluding(LocalMessageTemplateType.None)
            .ToImmutableArray(x => new LocalMessageTemplate(x));

        /// <summary>
        /// Static initialisers run in textual order, so All is filled before this line reads it.
        /// Single throws unless exactly one entry has the NoTemplate type.
        /// </summary>
        public static LocalMessageTemplate NoTemplate { get; } = All
            .Single(x => x.Type == LocalMessageTemplateType.NoTemplate);

        public string Id { get; }

        public override string Title => Type.GetDescription();

        /// <summary>
        /// After TrimStart this body is empty, so the rendered text is the greeting followed only
        /// by newlines.
        /// </summary>
        public string Body { get; } = "\n";
        public override ImmutableArray<MedicalCodeIdentity> Codes { get; } = ImmutableArray<MedicalCodeIdentity>.Empty;
        public MessageTemplateSource Source => MessageTemplateSource.ValviRel;
        public MessageTemplatePath Path { get; } = new MessageTemplatePath(ImmutableArray<MessageTemplateFolder>.Empty);
        public bool AllowReplyByDefault { get; }
        public ImmutableArray<TemplateAttachment> Attachments { get; } = ImmutableArray<TemplateAttachment>.Empty;

        public string Render(MessageTemplatePatient patient)
        {
            return MessageRenderer.RenderLocalTemplate(this, patient);
        }

        public LocalMessageTemplateType Type { get; }
        public MessageTemplateType TemplateType => MessageTemplateType.None;
        protected override string TypeDescription => "Local";
    }
}
