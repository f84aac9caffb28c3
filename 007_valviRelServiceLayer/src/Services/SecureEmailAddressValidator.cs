/*
 * Decides whether email addresses and URLs belong to accredited domains, and whether an address is
 * on a blocked-contact list. Both lists come from the API through a polling pipeline that starts
 * only when StartPollingForDomains is called. Each successful response replaces both in-memory
 * lists and is also written as a JSON cache file in a temp folder. When the lists have not been
 * set yet, the query methods load them from that cached file, so checks can use the last download
 * before a new fetch completes. Writes to both arrays happen under _syncRoot, while reads take no
 * lock and see whichever immutable array is current.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Email;

using Serilog;

using AllowedDomain = valviRel.Shared.Classes.AllowedDomain;

namespace valviRel.ServiceLayer.Services
{
    public class SecureEmailAddressValidator : ISecureEmailAddressValidator, IDisposable
    {
        /// <summary>
        /// Holds the polling subscription. It is created lazily, so constructing the service starts
        /// no timer or requests.
        /// </summary>
        private readonly Lazy<IDisposable> _disposable;
        private readonly IFileContentManager _fileContentManager;
        private readonly ISecureDomainValidatorShared _secureDomainValidatorShared;
        private readonly ISystemCalls _systemCalls;

        /// <remarks>Writes to this instance will only be performed from within _syncRoot.</remarks>
        private ImmutableArray<AllowedDomain> _accreditedDomains = ImmutableArray<AllowedDomain>.Empty;

        /// <summary>
        /// Replaced together with _accreditedDomains, under the same lock, from the same response.
        /// </summary>
        private ImmutableArray<BlockedContact> _blockedContacts = ImmutableArray<BlockedContact>.Empty;
        private readonly object _syncRoot = new();

        public SecureEmailAddressValidator(IApiClient apiClient,
                                           ISchedulerProvider schedulerProvider,
                                           IFileContentManagerFactory fileContentManagerFactory,
                                           ISystemCalls systemCalls,
                                           ISecureDomainValidatorShared secureEmailAddressValidatorShared,
                                           IIdentityProvider identityProvider)
        {
            _secureDomainValidatorShared = secureEmailAddressValidatorShared;
            _systemCalls = systemCalls;

            // The cache directory is valviRel/AccreditedEmailDomains under the system temp path.
            // The name and ".json" extension are passed to the factory for the files it manages.
            _fileContentManager = fileContentManagerFactory.Create(Path.Combine(_systemCalls.PathGetTempPath(), "valviRel", "AccreditedEmailDomains"),
                                                                   "AccreditedEmailDomains",
                                                                   ".json");

            // A tick fires at once (StartWith) and then every hour. A tick passes only when there
            // is no cache file or the file is at least a day old; for example, a file written 25
            // hours ago triggers a fetch, while one written 3 hours ago does not. CombineLatest
            // pairs ticks with the auth status, so a later change to AuthorisedIdentity also
            // triggers a fetch using the last passing tick. Each response is handled on the thread
            // pool.
            _disposable = LazyHelper.Create(() => Observable.Interval(TimeSpan.FromHours(1), schedulerProvider.ThreadPool)
                                                            .StartWith(0L)
                                                            .Where(_ => _TimePassedSinceLastFetchedAccreditedDomains() is not { } time || time >= TimeSpan.FromDays(1d))
                                                            .CombineLatest(identityProvider.GetObservableAuthStatus(), (_, cs) => cs)
                                                            .Where(auth => auth == AuthorisedStatus.AuthorisedIdentity)
                                                            .SelectMany(_ => apiClient.GetAccreditedEmailDomainsResponse())
                                                            .ObserveOn(schedulerProvider.ThreadPool)
                                                            .Subscribe(_UpdateAccreditedDomains));
        }

        /// <summary>
        /// Forces the lazy subscription to be created, which starts the pipeline with its immediate
        /// first tick.
        /// </summary>
        public void StartPollingForDomains()
        {
            LazyHelper.Evaluate(_disposable);
        }

        public bool IsValidSecureEmailAddress(string emailAddress)
        {
            // Fills the lists from the cache file if needed, then validates against whichever
            // array is current at that moment.
            _EnsureAccreditedDomains();

            return _secureDomainValidatorShared.IsValidSecureEmailAddress(emailAddress,
                                                                          _accreditedDomains);
        }

        public bool IsValidSecureUrl(string url)
        {
            _EnsureAccreditedDomains();

            return _secureDomainValidatorShared.IsValidSecureUrl(url,
                                                                 _accreditedDomains);
        }

        public bool IsBlockedEmailAddress(string emailAddress)
        {
            _EnsureAccreditedDomains();

            return !_blockedContacts.IsDefaultOrEmpty && _blockedContacts.Any(bc => _CompareNormalisedEmails(bc.Email, emailAddress));
        }

        public void Dispose()
        {
            // Disposes the subscription only if StartPollingForDomains created it.
            LazyHelper.IfCreatedDo(_disposable, x => x.Dispose());
        }

        private TimeSpan? _TimePassedSinceLastFetchedAccreditedDomains()
        {
            // Null when no cached file exists, because subtracting a null DateTime? gives null;
            // the polling filter treats null as due for a fetch.
            return _systemCalls.DateTimeNow - _fileContentManager.GetLatestContentFromDownloadDirectory()?.Info.LastWriteTime;
        }

        private void _EnsureAccreditedDomains()
        {
            // The file read is skipped only when both arrays differ from the Empty instance.
            // Otherwise the latest cached file is read again on every call.
            if (_accreditedDomains != ImmutableArray<AllowedDomain>.Empty && _blockedContacts != ImmutableArray<BlockedContact>.Empty)
            {
                return;
            }

            var fileContent = _fileContentManager.GetLatestContentFromDownloadDirectory()?.Content;

            // With no cache file, the lists stay as they are and checks run against them.
            if (fileContent == null)
            {
                return;
            }

            lock (_syncRoot)
            {
                // Check again inside the lock, in case we already obtained the accredited domains from a concurrent call to this method.
                if (_accreditedDomains != ImmutableArray<AllowedDomain>.Empty && _blockedContacts != ImmutableArray<BlockedContact>.Empty)
                {
                    return;
                }

                var accreditedEmailDomainsResponse = JSONHelpers.DeserializeSafe<AccreditedEmailDomainsResponse>(fileContent,
                                                                                                                 "Could not deserialise cached accredited domains file",
                                                                                                                 null);

                // An unreadable cache file is deleted so later calls do not try to parse it again,
                // and the lists are left unchanged.
                if (accreditedEmailDomainsResponse == null)
                {
                    _fileContentManager.DeleteLatestContentFromDownloadDirectory();
                    return;
                }

                _accreditedDomains = accreditedEmailDomainsResponse.AccreditedEmailDomains.Select(AllowedDomain.FromDto).ToImmutableArray();
                _blockedContacts = accreditedEmailDomainsResponse.BlockedContacts;
            }
        }

        private void _UpdateAccreditedDomains(WrappedHttpResult<AccreditedEmailDomainsResponse> result)
        {
            if (result.Success)
            {
                // The lock keeps this replacement from interleaving with the file load in
                // _EnsureAccreditedDomains.
                lock (_syncRoot)
                {
                    _accreditedDomains = result.Result.AccreditedEmailDomains.Select(AllowedDomain.FromDto).ToImmutableArray();
                    _blockedContacts = result.Result.BlockedContacts;
                }

                try
                {
                    // The response is written to a new file, then every other file in the download
                    // directory is cleared. That leaves one cache file, whose write time drives
                    // the daily fetch check. A write failure is only logged, since the in-memory
                    // lists are already updated.
                    _fileContentManager.ClearDownloadDirectoryContentExceptFile(_fileContentManager.WriteTextToFile(result.Result.SerializeSimple()));
                }
                catch (Exception e)
                {
                    Log.Error(e, "ExternalEmail: Failed to write cache of accredited email domains");
                }
            }
            else if (result.Message?.StatusCode is >= System.Net.HttpStatusCode.BadRequest and < System.Net.HttpStatusCode.InternalServerError)
            {
                Log.Error("ExternalEmail: {StatusCode} status code returned when fetching accredited email domains", (int)result.Message.StatusCode);
            }
            else
            {
                Log.Information("ExternalEmail: Failed to fetch accredited email domains");
            }
        }

        private bool _CompareNormalisedEmails(string emailOne,
                                              string emailTwo)
        {
            // Both sides are normalised before an ordinal string comparison.
            return emailOne.NormalizeEmailAddress().Equals(emailTwo.NormalizeEmailAddress());
        }
    }

    internal static class EmailAddressNormalisation
    {
        /// <summary>
        /// Addresses compare case-insensitively and without surrounding spaces.
        /// </summary>
        public static string NormalizeEmailAddress(this string emailAddress) => emailAddress?.Trim().ToLowerInvariant();
    }
}
