/*
 * Carries the fields for creating a message template: title and content, a template type read from
 * JSON by enum name, and optional SNOMED codes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valviRel.Shared.DTO;
using System.Collections.Immutable;
using valviRel.Shared;

namespace Valvirel.ClinicianMessaging.PublicDto
{
    public class AddTemplateRequest
    {
        [Required]
        public string Title { get; set; }

        [Required]
        public string Content { get; set; }

        /// <summary>
        /// Nullable so that [Required] rejects a missing type instead of accepting the enum's
        /// default.
        /// </summary>
        [Required]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TemplateType? TemplateType { get; set; }

        public ImmutableArray<SnomedCode>? SnomedCodes { get; set; }
    }
}
