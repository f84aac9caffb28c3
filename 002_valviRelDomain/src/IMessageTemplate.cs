/*
 * Describes a message template: its id, title, coded terms, source, type, path, reply default,
 * body and attachments.
 */
using System.Collections.Immutable;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface IMessageTemplate
    {
        string Id { get; }
        string Title { get; }

        ImmutableArray<MedicalCodeIdentity> Codes { get; }

        MessageTemplateSource Source { get; }

        MessageTemplateType TemplateType { get; }

        MessageTemplatePath Path { get; }

        bool AllowReplyByDefault { get; }

        string Body { get; }

        ImmutableArray<TemplateAttachment> Attachments { get; }

        /// <summary>
        /// Produces the template's text for the given patient.
        /// </summary>
        string Render(MessageTemplatePatient patient);

        /// <summary>
        /// Returns a description that, going by its name, leaves out sensitive data, for example
        /// for logs.
        /// </summary>
        string GetSafeDescriptionWithoutSensitiveData();
    }
}
