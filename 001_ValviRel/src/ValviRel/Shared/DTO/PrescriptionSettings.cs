/*
 * Two nullable prescription flags plus nested redirect settings.
 */
namespace valviRel.Shared.DTO
{
    public class PrescriptionSettings
    {
        public bool? IsEnabled { get; set; }
        public bool? IsRedirectEnabled { get; set; }
        public RedirectSettings RedirectSettings { get; set; }
    }
}
