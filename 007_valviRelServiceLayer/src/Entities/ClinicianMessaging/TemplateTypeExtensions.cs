/*
 * Maps a template type to a short level label.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public static class TemplateTypeExtensions
    {
        public static string GetLevel(this TemplateType type)
        {
            switch (type)
            {
                case TemplateType.ValvirelTemplate:
                    return "Valvirel";
                case TemplateType.WorkspaceTemplate:
                    return "Organisation";
                case TemplateType.UserTemplate:
                    return "User";
                default:
                    // Unknown and any value without a case, such as a cast integer, return
                    // "Unknown"; nameof keeps that text matched to the enum member's name.
                    return nameof(TemplateType.Unknown);
            }
        }
    }
}
