/*
 * Template sources, plus an Unknown case and a PharmacyFirst kind.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public enum TemplateType
    {
        UserTemplate,
        WorkspaceTemplate,
        ValvirelTemplate,
        Unknown,
        PharmacyFirst
    }
}
