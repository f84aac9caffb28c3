/*
 * List entries that carry only a template type and an empty title, with one shared instance per
 * template group.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public class NoTemplatesMarker : BaseTemplateListItem
    {
        /// <summary>
        /// The constructor is private, so the three static fields are the only instances and can be
        /// compared by reference.
        /// </summary>
        NoTemplatesMarker(TemplateType type)
        {
            Type = type;
            Title = string.Empty;
        }

        public static readonly NoTemplatesMarker UserMarker      = new NoTemplatesMarker(TemplateType.UserTemplate);
        public static readonly NoTemplatesMarker WorkspaceMarker = new NoTemplatesMarker(TemplateType.WorkspaceTemplate);
        public static readonly NoTemplatesMarker ValvirelMarker    = new NoTemplatesMarker(TemplateType.ValvirelTemplate);
    }
}
