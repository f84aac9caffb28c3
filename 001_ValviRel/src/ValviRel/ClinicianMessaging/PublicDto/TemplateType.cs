/*
 * Enumerates three template scopes, with GlobalTemplate as the zero default.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    public enum TemplateType
    {
        GlobalTemplate,
        WorkspaceTemplate,
        UserTemplate,
    }
}
