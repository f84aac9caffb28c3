/*
 * Carries the editable parts of a template: title, content and optional SNOMED codes, none of them
 * required.
 */
using System.Collections.Immutable;
using valviRel.Shared;
using valviRel.Shared.DTO;

namespace Valvirel.ClinicianMessaging.PublicDto
{
    public class EditTemplateRequest
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public ImmutableArray<SnomedCode>? SnomedCodes { get; set; }

    }
}
