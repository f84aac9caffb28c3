/*
 * Redirect title, URL and a nullable prescription-form flag.
 */
namespace valviRel.Shared.DTO
{
    public class RedirectSettings
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool? IsPrescriptionFormEnabled { get; set; }
    }
}
