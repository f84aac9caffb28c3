/*
 * Immutable record describing template use for a sent message, compared by value.
 */
namespace valviRel.Shared.DTO.ClinicianMessaging;

public record SendMessageMetadata(
    bool IsPresetTemplate,
    bool IsPostPatientMessage,
    string TemplateLevel,
    string TemplateGroup,
    string TemplateName);
