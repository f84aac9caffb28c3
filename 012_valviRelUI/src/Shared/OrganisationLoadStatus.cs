/*
 * Immutable load state for an organisation: either the shared Loaded instance, which has no
 * progress text, or a new not-loaded instance carrying a message.
 */
namespace valviRel.UI.Shared
{
    public class OrganisationLoadStatus
    {
        private OrganisationLoadStatus(bool isLoaded, string progressStatus)
        {
            IsLoaded = isLoaded;
            ProgressStatus = progressStatus;
        }

        public bool IsLoaded { get; }
        public string ProgressStatus { get; }

        public static OrganisationLoadStatus Loaded { get; } = new OrganisationLoadStatus(true, null);

        public static OrganisationLoadStatus Loading(string status) => new OrganisationLoadStatus(false, status);
    }
}
