/*
 * Declares contact search by term for a given UserIdentity, plus lists of frequently and recently
 * contacted EmailContact entries. All three calls are asynchronous and take a CancellationToken.
 * Search also takes an isContactBrowserOrigin flag and returns a ContactSearchServiceResult rather
 * than a bare array.
 */
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.Classes;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IContactSearchService
    {
        Task<ContactSearchServiceResult> SearchContacts(
            string searchTerm,
            UserIdentity userIdentity,
            bool isContactBrowserOrigin,
            CancellationToken cancellationToken);

        Task<ImmutableArray<EmailContact>> GetFrequentlyContacted(CancellationToken cancellationToken);
        Task<ImmutableArray<EmailContact>> GetRecentlyContacted(CancellationToken cancellationToken);
    }
}
