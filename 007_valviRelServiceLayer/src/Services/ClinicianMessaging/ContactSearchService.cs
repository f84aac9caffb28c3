/*
 * Looks up clinician email contacts through the external email service and turns its replies into
 * service-layer results. A blank search term returns the full alphabetical contact list, and any
 * other term is passed on to the server search. The frequently contacted list is cached in memory
 * for up to a day, with one cache entry per list position. The recently contacted list is fetched
 * fresh on every call. A failed or empty server reply becomes an empty result, not an exception.
 */
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging {
  public class ContactSearchService : IContactSearchService {
    private IExternalEmailService _externalEmailService;
    private const int _frequentContactsLimit = 6;
    private const int _recentlyContactedLimit = 6;
    /// <summary>
    /// Each entry costs one unit of the cache's size limit, so the cache holds at most six
    /// contacts, and each expires a day after it was set.
    /// </summary>
    private static readonly MemoryCacheEntryOptions _cacheEntryOptions = new MemoryCacheEntryOptions() {
      Size = 1,
      AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
    };

    private static readonly MemoryCacheOptions _memoryCacheOptions = new MemoryCacheOptions() {
      SizeLimit = _frequentContactsLimit
    };

    private readonly IReadAppSettings _appSettings;
    private readonly MemoryCache _frequentContactsCache;
    private readonly ImmutableArray<int> _keys;

    public ContactSearchService(IExternalEmailService externalEmailService,
      IReadAppSettings appSettings) {
      _externalEmailService = externalEmailService;
      _appSettings = appSettings;
      _frequentContactsCache = new MemoryCache(_memoryCacheOptions);
      // Keys 0 to 5 match the list positions used when contacts are written to the cache, so
      // reading them back keeps the server's order.
      _keys = Enumerable.Range(0, _frequentContactsLimit).ToArray().ToImmutableArray();
    }

    public async Task<ContactSearchServiceResult> SearchContacts(string searchTerm, UserIdentity userIdentity,
      bool isContactBrowserOrigin = true, CancellationToken cancellationToken = default) {
      // Null, empty and whitespace-only terms all skip the server search and return the default
      // alphabetical list.
      if (searchTerm.IsNullEmptyOrWhiteSpace()) {
        return await _GetDefaultContactList(searchTerm, cancellationToken);
      } else {
        var extServerResult =
          await _externalEmailService.SearchContacts(searchTerm, isContactBrowserOrigin, cancellationToken);
        // On failure the caller's own term is echoed back with no contacts and a total of 0. On
        // success the server's applied term is used, which may differ from what was typed.
        return !extServerResult.Success || extServerResult.Result == null
          ? new ContactSearchServiceResult(searchTerm, ImmutableArray<EmailContact>.Empty, 0)
          : new ContactSearchServiceResult(extServerResult.Result.AppliedSearchTerm, extServerResult.Result.Results, extServerResult.Result.TotalOrganisationContacts);
      }
    }

    public async Task<ImmutableArray<EmailContact>> GetFrequentlyContacted(CancellationToken cancellationToken) {
      // An empty cache means a first call, expired entries or an earlier failed fetch. A failed
      // fetch returns an empty array, which adds nothing, so the next call tries the server again.
      if (_frequentContactsCache.Count == 0) {
        var result = await _GetFrequentlyContactedFromServer(cancellationToken);
        _AddContactsToCache(result);
        return result;
      } else {
        var cachedResults = _keys.Select(k => _frequentContactsCache.Get<EmailContact>(k)).FilterNotNullImmutableArray();
        // A partial cache triggers a full refetch. If the server has only four frequent contacts,
        // the cache holds four, the length check fails on every call, and each call goes back to
        // the server.
        if (cachedResults.Length != _frequentContactsLimit) {
          var retrievedFromServer = await _GetFrequentlyContactedFromServer(cancellationToken);
          _AddContactsToCache(retrievedFromServer);
          return retrievedFromServer;
        }
        return cachedResults;
      }
    }

    public async Task<ImmutableArray<EmailContact>> GetRecentlyContacted(CancellationToken cancellationToken) {
      var serverResult = await _externalEmailService.GetContacts(ContactSortDirection.RecentlyContacted, _recentlyContactedLimit, cancellationToken);
      return serverResult is { Success: true, Result: { } } ? serverResult.Result.Results : ImmutableArray<EmailContact>.Empty;
    }

    private async Task<ImmutableArray<EmailContact>> _GetFrequentlyContactedFromServer(CancellationToken cancellationToken) {
      var serverResult = await _externalEmailService.GetContacts(ContactSortDirection.MessageFrequency, _frequentContactsLimit, cancellationToken);
      return serverResult is { Success: true, Result: { } } ? serverResult.Result.Results : ImmutableArray<EmailContact>.Empty;
    }

    private void _AddContactsToCache(ImmutableArray<EmailContact> contacts) {
      foreach (var contact in contacts) {
        // Each contact is keyed by its position in the server list. For example, the third contact
        // is stored under key 2, which lines up with the keys read back in GetFrequentlyContacted.
        _frequentContactsCache.Set(contacts.IndexOf(contact), contact, _cacheEntryOptions);
      }
    }

    private async Task<ContactSearchServiceResult> _GetDefaultContactList(string searchTerm, CancellationToken cancellationToken) {
      // A null limit asks for contacts with no count cap.
      var serverResult = await _externalEmailService.GetContacts(ContactSortDirection.Alphabetical, null, cancellationToken);
      return !serverResult.Success || serverResult.Result == null
        ? new ContactSearchServiceResult(searchTerm, ImmutableArray<EmailContact>.Empty, 0)
        : new ContactSearchServiceResult(searchTerm, serverResult.Result.Results, serverResult.Result.TotalOrganisationContacts);
    }
  }
}
