using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// Same data as ContactSearchResults in a different argument order; keep the two in step when
    /// adding fields.
    /// </summary>
    public class ContactSearchServiceResult
    {
        public ContactSearchServiceResult(string appliedSearchTerm, ImmutableArray<EmailContact> matchingContacts, int totalOrganisationContacts)
        {
            AppliedSearchTerm = appliedSearchTerm;
            MatchingContacts = matchingContacts;
            TotalOrganisationContacts = totalOrganisationContacts;
        }

        public string AppliedSearchTerm { get; }

        public ImmutableArray<EmailContact> MatchingContacts { get; }

        /// <summary>
        /// This is the "real" total number of contacts available, regardless of any applied filters.<br />
        /// You will want this value when checking whether it is necessary to display a search bar.
        /// </summary>
        public int TotalOrganisationContacts { get; }
    }
}
