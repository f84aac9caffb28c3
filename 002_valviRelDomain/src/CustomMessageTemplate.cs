/*
 * Holds a single-message template built from caller-supplied values, and renders it for a patient.
 * Rendering hands the body to MessageRenderer.RenderCustomTemplate, which puts a greeting chosen
 * from the patient's details in front of it. Every property is set once in the constructor,
 * reached through the static factory or a subclass, and never changes afterwards.
 */
using System.Collections.Immutable;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class CustomMessageTemplate : MessageTemplateBase, IMessageTemplate
    {
        public static CustomMessageTemplate CreateCustomMessageTemplate(string id, string title, string body,
            ImmutableArray<MedicalCodeIdentity> codes, MessageTemplateSource source, MessageTemplatePath path,
            bool allowReplyByDefault, ImmutableArray<TemplateAttachment> attachments) =>
            new CustomMessageTemplate(id, title, body, codes, source, path, allowReplyByDefault, attachments);

        /// <summary>
        /// The constructor is protected, so subclasses can build instances. Outside code goes
        /// through CreateCustomMessageTemplate, which adds no checks, so arrays and strings are
        /// stored exactly as given.
        /// </summary>
        protected CustomMessageTemplate(
            string id,
            string title,
            string body,
            ImmutableArray<MedicalCodeIdentity> codes,
            MessageTemplateSource source,
            MessageTemplatePath path,
            bool allowReplyByDefault,
            ImmutableArray<TemplateAttachment> attachments
        )
        {
            Id = id;
            Title = title;
            Body = body;
            Codes = codes;
            Source = source;
            Path = path;
            AllowReplyByDefault = allowReplyByDefault;
            Attachments = attachments;
        }

        public string Id { get; }

        public override string Title { get; }

        public string Body { get; }

        public override ImmutableArray<MedicalCodeIdentity> Codes { get; }

        public MessageTemplateSource Source { get; }

        public MessageTemplateType TemplateType => MessageTemplateType.SingleMessage;

        public MessageTemplatePath Path { get; }

        public bool AllowReplyByDefault { get; }

        public string Render(MessageTemplatePatient patient)
        {
            // An empty or whitespace-only body comes back as an empty string and an error is
            // logged. It does not produce a greeting-only message.
            return MessageRenderer.RenderCustomTemplate(this, patient);
        }

        public ImmutableArray<TemplateAttachment> Attachments { get; }

        /// <summary>
        /// GetSafeDescriptionWithoutSensitiveData labels this template with the description of its
        /// Source value.
        /// </summary>
        protected override string TypeDescription => Source.GetDescription();
    }
}
