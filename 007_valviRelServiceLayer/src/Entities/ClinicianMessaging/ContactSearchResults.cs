using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public class ContactSearchResults
    {
        /// <summary>
        /// The search term defaults to null, meaning the results were not filtered.
        /// </summary>
        public ContactSearchResults(int totalOrganisationContacts, ImmutableArray<EmailContact> results, string appliedSearchTerm = null)
        {
            TotalOrganisationContacts = totalOrganisationContacts;
            Results = results;
            AppliedSearchTerm = appliedSearchTerm;
        }

        /// <summary>
        /// This is the "real" total number of contacts available, regardless of any applied filters.<br />
        /// You will want this value when checking whether it is necessary to display a search bar.
        /// </summary>
        public int TotalOrganisationContacts { get; }

        /// <summary>
        /// Subset of the organisation contacts, filtered with the given <see cref="AppliedSearchTerm"/>
        /// </summary>
        public ImmutableArray<EmailContact> Results { get; }

        /// <summary>
        /// The search term used to filter the <see cref="Results"/>
        /// </summary>
        public string AppliedSearchTerm { get; }
    }
}
