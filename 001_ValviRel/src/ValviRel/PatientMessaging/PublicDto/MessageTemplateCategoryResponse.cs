/*
 * Returns template categories, each pairing a heading with a TemplatePath; the list itself may be
 * null.
 */
using System.Collections.Immutable;

namespace Valvirel.PatientMessaging.PublicDto
{
    public class MessageTemplateCategoryResponse
    {
        public ImmutableArray<TemplateCategory>? Categories { get; set; }
    }

    public class TemplateCategory
    {
        public string Heading { get; set; }
        public TemplatePath Path { get; set; }
    }
}
