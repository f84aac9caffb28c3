/*
 * Keeps three in-memory template caches (custom message templates from user, organisation and
 * preset sources; Florey templates; and pathway templates), fills them from the API client, and
 * exposes each cache as a snapshot getter and as an observable. The constructor wires the
 * triggers. Organisation change pushes and changes to which Florey features are enabled mark a
 * cache stale. Identity and app-setting streams start the first fetches. A refresh returns early
 * when the cache is already current for the same organisation. Otherwise it fetches, maps server
 * DTOs to domain models, keeps earlier templates for any source that comes back empty, and writes
 * the new cache value back. Disposing the service releases the constructor's subscriptions.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using static Valvirel.Library.Extensions.StringExtensions;
using static valviRel.ServiceLayer.Services.IdentityServiceExtensions;
using Serilog;
using FloreyMessageTemplate = valviRel.Domain.FloreyMessageTemplate;
using ScheduledMessageTemplate = valviRel.Domain.ScheduledMessageTemplate;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>This service centralises access to the transient and persisted templates.</summary>
    public partial class MessageTemplateService : IMessageTemplateService, IDisposable
    {
        /// <summary>
        /// These are the features that gate Florey fetching. When the enabled subset of this list
        /// changes, the Florey cache is marked stale. The first Florey fetch waits until at least
        /// one of them is enabled.
        /// </summary>
        private static readonly ImmutableArray<FeatureName> _floreyFeatures = ImmutableArray.Create
        (
            FeatureName.Florey,
            FeatureName.FloreyBeta,
            FeatureName.FloreyAlpha,
            FeatureName.FloreyValviRelPlus
        );

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly valviRel.Domain.IReadAppSettings _readAppSettings;
        /// <summary>
        /// Starts from TemplateCache.Initial (not latest, zero attempts, no organisation, empty)
        /// and is given _IsNoChangeInCache to compare successive values.
        /// </summary>
        private readonly LatestValueObservable<TemplateCache<CustomMessageTemplate>> _messageTemplateCache = LatestValueObservable.Create(TemplateCache<CustomMessageTemplate>.Initial, _IsNoChangeInCache);
        private readonly LatestValueObservable<TemplateCache<FloreyMessageTemplate>> _floreyTemplateCache = LatestValueObservable.Create(TemplateCache<FloreyMessageTemplate>.Initial, _IsNoChangeInCache);
        /// <summary>
        /// Successive pathway arrays are compared element by element through JSON serialisation, so
        /// a refetch that returns identical pathways compares as equal.
        /// </summary>
        private readonly LatestValueObservable<ImmutableArray<MultiMessageTemplate>> _multiMessageTemplatesCache = LatestValueObservable.Create(ImmutableArray<MultiMessageTemplate>.Empty, (a, b) => a.SequenceEqualsByFunction(b, Valvirel.Library.Extensions.JSONHelpers.SerializeAreSame));

        private readonly IDisposable _disposable;

        public MessageTemplateService(
            ISchedulerProvider schedulerProvider,
            IApiClient apiClient,
            IOrganisationWebChangeService organisationWebChangeService,
            IIdentityProvider identityProvider,
            valviRel.Domain.IReadAppSettings readAppSettings
        )
        {
            _schedulerProvider = schedulerProvider;
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _readAppSettings = readAppSettings;

            // Any Templates push from the organisation change service replaces the custom cache
            // with its AsStale copy. The stale value reaches the SelectAsync in
            // GetObservableCustomMessageTemplates, where the refresh check no longer returns
            // early.
            var subCacheSmsTemplatesClear = organisationWebChangeService
                .GetObservableTicksOnTypePush(OrganisationChangeType.Templates, false, false)
                .ObserveOn(schedulerProvider.ThreadPool)
                .Subscribe(a => _messageTemplateCache.UpdateFromExisting(x => x.AsStale()));

            // The Florey cache goes stale on two triggers: a change in which Florey features are
            // enabled, or a FloreyTemplate organisation push.
            var subFloreyTemplatesClear = _GetObservableFeaturesChanged(_floreyFeatures)
                .Merge(organisationWebChangeService.GetObservableTicksOnTypePush(OrganisationChangeType.FloreyTemplate, false, false))
                .ObserveOn(schedulerProvider.ThreadPool)
                .Subscribe(a => _floreyTemplateCache.UpdateFromExisting(x => x.AsStale()));

            // The lambda passes the current cache marked stale, so the IsLatest check in the
            // refresh does not return early. It passes false, so the attempt limit does not apply
            // here.
            var subInitialTemplatesHydtrate = _SubscribeOnAnyFeaturesFirstEnabled
            (
                ImmutableArray<FeatureName>.Empty,
                a => _OnCacheChangeRefreshMessageTemplates(_messageTemplateCache.LatestValue.AsStale(), false)
            );

            // Pathway templates are refetched every time an approved organisation id is emitted,
            // with no feature gating.
            var subSinglePathwaysHydrate = _SubscribeOnOrganisationKnown(_OnPathwayTemplateRefresh);

            // The first Florey fetch needs both an approved organisation id and at least one
            // enabled feature from _floreyFeatures.
            var subFloreyTemplatesHydrate = _SubscribeOnAnyFeaturesFirstEnabled
            (
                _floreyFeatures,
                a => _OnCacheChangeRefreshFlorey(_floreyTemplateCache.LatestValue.AsStale(), false)
            );
            
            // Collects the constructor's five subscriptions and two of the caches into one
            // disposable that Dispose releases.
            _disposable = System.Reactive.Disposables.Disposable.Create(() =>
            {
                subCacheSmsTemplatesClear.Dispose();
                subFloreyTemplatesClear.Dispose();
                subInitialTemplatesHydtrate.Dispose();
                subSinglePathwaysHydrate.Dispose();
                subFloreyTemplatesHydrate.Dispose();

                _messageTemplateCache.Dispose();
                _multiMessageTemplatesCache.Dispose();
            });
        }

        /// <summary>
        /// Every cache value passes through _OnCacheChangeRefreshMessageTemplates. Values after the
        /// first (nx above zero) apply the attempt limit. Trace: AsStale sets the count to 0. A
        /// failed fetch stores count 1 as not latest, which flows back and retries, giving count 2.
        /// The next pass sees 2 &gt; 1 and stops. The preset filter runs last, so
        /// HidePresetMessageTemplates is read at each emission.
        /// </summary>
        public IObservable<ImmutableArray<CustomMessageTemplate>> GetObservableCustomMessageTemplates()
        {
            // Distinct until changed based on the Domain models and not based on the Cache object.
            return _messageTemplateCache.GetObservable(true)
                .SelectAsync((x, nx) => _OnCacheChangeRefreshMessageTemplates(x, nx > 0), _schedulerProvider.ThreadPool)
                .WithInitialValue(() => _messageTemplateCache.LatestValue, nameof(GetObservableCustomMessageTemplates))
                .Select(x => x.Templates)
                .DistinctUntilChangedStruct()
                .Select(_FilterCustomMessageTemplatesByFeature);
        }

        /// <summary>
        /// Returns the current snapshot filtered by feature; it never triggers a fetch.
        /// </summary>
        public ImmutableArray<CustomMessageTemplate> GetCustomMessageTemplates()
        {
            return _FilterCustomMessageTemplatesByFeature(_messageTemplateCache.LatestValue.Templates);
        }

        /// <summary>
        /// Uses the same refresh-on-emission pipeline as the custom templates, but with the Florey
        /// refresh and without any feature filtering.
        /// </summary>
        public IObservable<ImmutableArray<FloreyMessageTemplate>> GetObservableFloreyMessageTemplates()
        {
            return _floreyTemplateCache.GetObservable(true)
                .SelectAsync((x, nx) => _OnCacheChangeRefreshFlorey(x, nx > 0), _schedulerProvider.ThreadPool)
                .WithInitialValue(() => _floreyTemplateCache.LatestValue, nameof(GetObservableFloreyMessageTemplates))
                .Select(x => x.Templates)
                .DistinctUntilChangedStruct();
        }

        /// <summary>
        /// Returns the current Florey snapshot without filtering or fetching.
        /// </summary>
        public ImmutableArray<FloreyMessageTemplate> GetFloreyMessageTemplates()
        {
            return _floreyTemplateCache.LatestValue.Templates;
        }

        /// <summary>
        /// Nothing in this pipeline fetches. Pathway values come only from
        /// _OnPathwayTemplateRefresh writing into the cache.
        /// </summary>
        public IObservable<ImmutableArray<MultiMessageTemplate>> GetObservablePathwayTemplates()
        {
            return _multiMessageTemplatesCache.GetObservable(true)
                .DistinctUntilChangedStruct()
                .Select(_FilterPathwaysByFeature);
        }

        /// <summary>
        /// Returns the current pathway snapshot; it never triggers a fetch.
        /// </summary>
        public ImmutableArray<MultiMessageTemplate> GetPathwayTemplates()
        {
            return _FilterPathwaysByFeature(_multiMessageTemplatesCache.LatestValue);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// Each settings change is mapped to the currently enabled subset as index-tagged tuples
        /// keyed as a collection. A settings change that leaves that subset as it was emits
        /// nothing.
        /// </summary>
        private IObservable<Unit> _GetObservableFeaturesChanged(ImmutableArray<FeatureName> featureNames)
        {
            // Emit a unit if any of the features under consideration changed.
            return _readAppSettings.GetObservableChanges()
                .Select(_ => _FilterToEnabled(featureNames).ToImmutableArray((x, i) => TupleEquatable.Create(x, i)))
                .DistinctUntilChangedSafe(CollectionKey.Create)
                .ToObsUnit();
        }

        /// <summary>
        /// Applies _IsTemplateEnabled to every template, so only preset-sourced templates can be
        /// removed.
        /// </summary>
        private ImmutableArray<CustomMessageTemplate> _FilterCustomMessageTemplatesByFeature(ImmutableArray<CustomMessageTemplate> customMessageTemplates)
        {
            return customMessageTemplates.FilterToImmutableArray(_IsTemplateEnabled);
        }

        /// <summary>
        /// Returns the array as given. Both pathway getters route through it.
        /// </summary>
        private ImmutableArray<MultiMessageTemplate> _FilterPathwaysByFeature(ImmutableArray<MultiMessageTemplate> multiMessageTemplates)
        {
            return multiMessageTemplates;
        }

        private IDisposable _SubscribeOnAnyFeaturesFirstEnabled(ImmutableArray<FeatureName> features, Func<int, Task> fnSubscribe)
        {
            // Given a set of candidate features.
            // As soon as any of them is enabled.
            // Call back the function provided.
            var approvedOrganisationId = _identityProvider.GetObservableApprovedOrganisationId();

            // Re-evaluated on every settings change, so it reads the feature state at that moment.
            Func<ImmutableHashSet<FeatureName>> fnGetEnabledSet = () => _FilterToEnabled(features);

            // As a general approach we only care about any of the set features becoming enabled.
            // We don't care about them becoming disabled hence we accumulate beyond the ready and settings change propogation.
            var isAtLeastOneFeatureEnabled = _readAppSettings.GetObservableChanges()
                .Scan(fnGetEnabledSet(), (agg, _) => agg.AddRange(fnGetEnabledSet()))
                .Select(x => x.Count)
                .Where(x => x > 0)
                .DistinctUntilChangedSafe();

            // CombineLatest keeps the latest organisation id. Once the feature condition has
            // emitted, each new organisation id runs fnSubscribe again on the thread pool.
            return approvedOrganisationId
                .CombineLatest(isAtLeastOneFeatureEnabled, (a, b) => a)
                .SubscribeAsync(_schedulerProvider.ThreadPool, fnSubscribe);
        }

        /// <summary>
        /// Each emitted approved organisation id is passed to fnSubscribe on the thread pool.
        /// </summary>
        private IDisposable _SubscribeOnOrganisationKnown(Func<int, Task> fnSubscribe)
        {
            var isOrnganisationKnown = _identityProvider.GetObservableApprovedOrganisationId()
                .SubscribeAsync(_schedulerProvider.ThreadPool, fnSubscribe);

            return isOrnganisationKnown;
        }

        /// <summary>
        /// A null array yields an empty one. Each SNOMED concept id becomes a medical code identity
        /// in the SNOMED scheme, in the same order.
        /// </summary>
        private ImmutableArray<valviRel.Shared.MedicalRecord.MedicalCodeIdentity> _MapToDomainMedicalCodes(ImmutableArray<SnomedCode>? snomedCodes)
        {
            return snomedCodes != null
                ? snomedCodes.Value.Select(x => new valviRel.Shared.MedicalRecord.MedicalCodeIdentity(x.ConceptId, valviRel.Shared.MedicalRecord.Scheme.SNOMED)).ToImmutableArray()
                : ImmutableArray<valviRel.Shared.MedicalRecord.MedicalCodeIdentity>.Empty;
        }

        /// <summary>
        /// A null path or null folder list yields an empty path. Folder names are copied in order.
        /// </summary>
        private static MessageTemplatePath _MapPath(TemplatePath path)
        {
            var folders = path?.Folders?.ToImmutableArray(x => new MessageTemplateFolder(x.Name));

            return new MessageTemplatePath(folders ?? ImmutableArray<MessageTemplateFolder>.Empty);
        }

        /// <summary>
        /// Null input stays null; callers substitute an empty array.
        /// </summary>
        private ImmutableArray<TemplateAttachment>? _MapToDomainAttachments(ImmutableArray<MessageTemplateAttachment>? dtoAttachments)
        {
            return dtoAttachments?.ToImmutableArray(dto => new TemplateAttachment(dto.Id, dto.FileName, dto.FileSize));
        }

        /// <summary>
        /// Every entry whose id is duplicated is dropped, not only the extras. Example: ids [1, 2,
        /// 2] give groups 1 (count 1) and 2 (count 2). Only id 1 is kept, and the warning lists 2.
        /// </summary>
        private ImmutableArray<MultiMessageTemplate> _MapToDomainPathwayTemplates(ImmutableArray<PathwayTemplate> pathwayTemplates)
        {
            var splitPathways = pathwayTemplates
                .GroupBy(x => x.Id)
                .ToFiltered(x => x.Count() == 1);

            if (splitPathways.Excluded.Any())
            {
                Log.Warning($"Filtered out pathway templates with duplicate ids {splitPathways.Excluded.Select(x => x.Key).ToCommaSeperated()}.");
            }

            var domainModels = splitPathways.Included
                .Select(x => x.First())
                .Select(x =>
                {
                    var source = MessageTemplateSource.ValviRel;

                    // When a pathway has a null scheduled message list, this result is null and
                    // the pathway fails below.
                    var mappedScheudledMessages = x.ScheduledMessageTemplates?
                        .Select(y => ScheduledMessageTemplate.CreateScheduledMessageTemplate(
                            y.Title,
                            y.Body,
                            source,
                            y.DelaySpan?.ToTimeSpan(),
                            y.Order))
                        .ToFiltered(y => y.Success);

                    // A pathway is rejected whole if it has a null list or any scheduled message
                    // that fails to build; partial pathways are never kept.
                    if (mappedScheudledMessages == null || mappedScheudledMessages.Excluded.Any())
                    {
                        return WrappedResult.Fail<MultiMessageTemplate>("Expected all scheduled message templates to be valid");
                    }

                    var validOrderedScheduledMessageTemplates = mappedScheudledMessages.Included.ToImmutableArray(y => y.Result);

                    // Orders must be unique within a pathway. Example: orders 1, 2, 2 fail the
                    // whole pathway.
                    if (validOrderedScheduledMessageTemplates.GroupBy(y => y.Order).ToFiltered(y => y.Count() == 1).Excluded.Any())
                    {
                        return WrappedResult.Fail<MultiMessageTemplate>("Expected all scheduled message templates to have unique orders");
                    }

                    // Creation can still fail. Every failure is collected by the ToFiltered below.
                    return MultiMessageTemplate.CreateMultiMessageTemplate(
                        x.Id,
                        x.Title,
                        _MapToDomainMedicalCodes(x.SnomedCodes),
                        source,
                        _MapPath(x.Path),
                        validOrderedScheduledMessageTemplates);
                })
                .ToFiltered(x => x.Success);

            // Failed pathways are logged with their error text and then left out of the result.
            if (domainModels.Excluded.Any())
            {
                Log.Warning($"Filtered out pathway templates with errors {domainModels.Excluded.Select(x => x.Error).ToCommaSeperated()}.");
            }

            return domainModels.Included.Select(x => x.Result).ToImmutableArray();
        }

        /// <summary>
        /// When the request fails or throws, PerformSafe yields the null fallback and the method
        /// returns without touching the cache, so the previous pathways stay.
        /// </summary>
        private async Task _OnPathwayTemplateRefresh(int valviRelOrgId)
        {
            var refreshedTemplates = await PerformSafe.PerformTask(async () =>
            {
                var templates = await _apiClient.GetPathwayTemplatesWithResponse(valviRelOrgId);
                return templates.Success ? templates.Result : null;
            }, null, "Could not retrieve pathway templates from server");

            if (refreshedTemplates == null)
            {
                return;
            }

            // The JSON-based comparer on this cache treats an identical refetch as unchanged.
            _multiMessageTemplatesCache.Update(_MapToDomainPathwayTemplates(refreshedTemplates.Value));
        }
        
        /// <summary>
        /// Returns early when the organisation is unknown, when the cache is current for the same
        /// organisation, or when the attempt limit is reached. Otherwise it fetches, writes the
        /// result into the cache and returns it. That write flows back through the observable,
        /// where the IsLatest and same-organisation check returns at once on success.
        /// </summary>
        private async Task<TemplateCache<CustomMessageTemplate>> _OnCacheChangeRefreshMessageTemplates(TemplateCache<CustomMessageTemplate> existing, bool limitAttemptCount)
        {
            var orgStatus = _identityProvider.GetOrganisationStatus();

            var isOrgKnown = orgStatus.OrgId != null;

            // Example: existing has IsLatest true and OrgId 5, and the status OrgId is 5, so it
            // returns with no fetch. With OrgId 6 instead, it fetches.
            if (!isOrgKnown || (existing.IsLatest && existing.OrgId == orgStatus.OrgId) || (limitAttemptCount && existing.FetchAttemptCount > 1))
            {
                return existing;
            }

            // Organisation-level templates are requested only when the user's status is Approved.
            var refreshed = await _RefreshCustomMessageTemplatesFromServer(orgStatus.OrgId.Value, orgStatus.Status == OrganisationUserApprovalStatus.Approved);

            if (refreshed == null)
            {
                // A null result means the fetch threw; the cache is left as it was.
                return existing;
            }

            _messageTemplateCache.Update(refreshed);

            return refreshed;
        }

        /// <summary>
        /// Follows the same rules as the custom template refresh, but reads the organisation id
        /// from GetOrganisation and has no approval check.
        /// </summary>
        private async Task<TemplateCache<FloreyMessageTemplate>> _OnCacheChangeRefreshFlorey(TemplateCache<FloreyMessageTemplate> existing, bool limitAttemptCount)
        {
            var orgStatus = _identityProvider.GetOrganisation();

            var isOrgKnown = orgStatus.ValviRelId != null;

            if (!isOrgKnown || (existing.IsLatest && existing.OrgId == orgStatus.ValviRelId) || (limitAttemptCount && existing.FetchAttemptCount > 1))
            {
                return existing;
            }

            var refreshed = await _RefreshFloreyTemplatesFromServer(orgStatus.ValviRelId.Value);

            if (refreshed == null)
            {
                return existing;
            }

            _floreyTemplateCache.Update(refreshed);

            return refreshed;
        }

        /// <summary>
        /// The success flag becomes IsLatest, so a failed fetch leaves the cache eligible for
        /// another attempt. The attempt count builds on the cache's latest value. An empty list,
        /// whether failed or successful, keeps the previously cached Florey templates.
        /// </summary>
        private Task<TemplateCache<FloreyMessageTemplate>> _RefreshFloreyTemplatesFromServer(int organisationId)
        {
            return PerformSafe.PerformTask(async () =>
            {
                var (templatesFromServer, success) = await _GetTemplates
                (
                    FeatureName.Florey,
                    x => x.GetFloreyTemplatesWithResponse(organisationId),
                    _MapFloreyTemplatesResponse
                );

                var existing = _floreyTemplateCache.LatestValue;

                var resultOf = templatesFromServer.Length > 0 ? templatesFromServer : existing.Templates;

                return TemplateCache<FloreyMessageTemplate>.FromServer
                (
                    success,
                    organisationId,
                    existing.FetchAttemptCount + 1,
                    resultOf
                );
            }, null, "Error getting templates from web server");
        }

        /// <summary>
        /// Every template in a group gets a one-folder path named after the group heading.
        /// Templates whose availability cannot be mapped come back null and are filtered out.
        /// </summary>
        private static ImmutableArray<FloreyMessageTemplate> _MapFloreyMessageGroup(Valvirel.PatientMessaging.PublicDto.FloreyMessageGroup floreyMessageGroup)
        {
            var floreyPath = new MessageTemplatePath(ImmutableArray.Create(new MessageTemplateFolder(floreyMessageGroup.Heading)));

            return (floreyMessageGroup.MessageTemplates?.Select(x => _MapFloreyMessageTemplate(floreyPath, x))).FilterNotNullImmutableArray();
        }

        private static FloreyMessageTemplate _MapFloreyMessageTemplate(MessageTemplatePath path, Valvirel.PatientMessaging.PublicDto.FloreyMessageTemplate floreyMessageTemplate)
        {
            // Null means there is no domain state for this availability and product pair; the
            // template is dropped.
            var availabilityState = _TryMapFloreyAvailabilityState(floreyMessageTemplate.Availability, floreyMessageTemplate.Type);

            if (availabilityState == null)
            {
                return null;
            }

            var condition = new FloreyMessageTemplate.FloreyCondition(
                floreyMessageTemplate.Id,
                floreyMessageTemplate.Title,
                floreyMessageTemplate.MedicalCodeIdentity);

            // Organisation-made products count as organisation-sourced; all other Florey products
            // are vendor-supplied.
            var source = floreyMessageTemplate.Type == FloreyProductType.OrganisationCustom
                ? MessageTemplateSource.Organisation
                : MessageTemplateSource.ValviRel;

            // The numeric id is stored as a string. A null DefaultUserGroupId stays null.
            return new FloreyMessageTemplate(
                floreyMessageTemplate.Title,
                floreyMessageTemplate.Id.ToString(),
                condition,
                availabilityState.Value,
                path,
                floreyMessageTemplate.CanSchedule,
                floreyMessageTemplate.TemplateBody,
                floreyMessageTemplate.AvailableInBatchForFree,
                floreyMessageTemplate.SupportArticleUrl,
                source,
                floreyMessageTemplate.DefaultUserGroupId?.ToString());
        }

        /// <summary>
        /// Returns null for any pair without a domain state and logs it. The two available states
        /// and ComingSoon split products into free, paywall and plus variants.
        /// </summary>
        private static FloreyMessageTemplate.FloreyAvailabilityState? _TryMapFloreyAvailabilityState(
            Valvirel.PatientMessaging.PublicDto.FloreyAvailabilityState availabilityState,
            FloreyProductType productType)
        {
            switch (availabilityState)
            {
                // Available and AvailableForTestPatient map to the same domain state; batch-only
                // access is carried separately by AvailableInBatchForFree.
                case Valvirel.PatientMessaging.PublicDto.FloreyAvailabilityState.Available:
                case Valvirel.PatientMessaging.PublicDto.FloreyAvailabilityState.AvailableForTestPatient:
                    // These six product types are all free; Paywall and ValviRelPlus get their own
                    // states.
                    switch (productType)
                    {
                        case FloreyProductType.Standard:
                        case FloreyProductType.Partnered:
                        case FloreyProductType.BehaviourChange:
                        case FloreyProductType.OrganisationCustom:
                        case FloreyProductType.WaitingListValidation:
                        case FloreyProductType.RenbetiaQuestionnaires:
                            return FloreyMessageTemplate.FloreyAvailabilityState.FreeAvailable;

                        case FloreyProductType.Paywall:
                            return FloreyMessageTemplate.FloreyAvailabilityState.PaywallAvailable;

                        case FloreyProductType.ValviRelPlus:
                            return FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusAvailable;

                        // Unrecognised product values are logged and dropped rather than thrown.
                        default:
                            Log.Warning($"Unknown Available Florey Product Type {productType}");
                            return null;
                    }

                case Valvirel.PatientMessaging.PublicDto.FloreyAvailabilityState.ComingSoon:
                    switch (productType)
                    {
                        case FloreyProductType.Standard:
                        case FloreyProductType.Partnered:
                        case FloreyProductType.BehaviourChange:
                        case FloreyProductType.OrganisationCustom:
                        case FloreyProductType.WaitingListValidation:
                        case FloreyProductType.RenbetiaQuestionnaires:
                            return FloreyMessageTemplate.FloreyAvailabilityState.FreeComingSoon;

                        case FloreyProductType.Paywall:
                            return FloreyMessageTemplate.FloreyAvailabilityState.PaywallComingSoon;

                        case FloreyProductType.ValviRelPlus:
                            return FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusComingSoon;

                        default:
                            Log.Warning($"Unknown Coming Soon Florey Product Type {productType}");
                            return null;
                    }

                // Only paid products have a blocked domain state; any other blocked product is
                // logged and dropped.
                case Valvirel.PatientMessaging.PublicDto.FloreyAvailabilityState.Blocked:
                    switch (productType)
                    {
                        case FloreyProductType.Paywall:
                            return FloreyMessageTemplate.FloreyAvailabilityState.PaywallBlocked;

                        case FloreyProductType.ValviRelPlus:
                            return FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusBlocked;

                        default:
                            Log.Warning($"Unexpected Blocked Florey Product Type {productType}");
                            return null;
                    }

                default:
                    Log.Warning($"Unknown Florey Availability State {availabilityState}");
                    return null;
            }
        }

        /// <summary>
        /// Unapproved users get an empty organisation list marked unsuccessful, so the combined
        /// success is false and the cache stays not latest. Each source falls back on its own.
        /// Example: user returns 3, organisation returns none, preset returns 5. The result holds
        /// the 3 new user templates, the previously cached organisation templates and the 5 preset
        /// ones, sorted by Id.
        /// </summary>
        private Task<TemplateCache<CustomMessageTemplate>> _RefreshCustomMessageTemplatesFromServer(int organisationId, bool isUserApprovedInOrg)
        {
            return PerformSafe.PerformTask(async () =>
            {
                var (group, successOne) = isUserApprovedInOrg
                    ? await _GetTemplates(x => x.GetOrganisationMessageTemplatesWithResponse(organisationId))
                    : (ImmutableArray<MessageTemplateResponse>.Empty, false);

                // The three requests are awaited one after another, not in parallel.
                var (individual, successTwo) = await _GetTemplates(x => x.GetUserMessageTemplatesWithResponse(organisationId));

                var (valvirel, successThree) = await _GetTemplates(x => x.GetValviRelMessageTemplatesWithResponse(organisationId));

                var success = successOne && successTwo && successThree;

                var individualDomainModels = _MapToDomainMessageTemplates(individual, MessageTemplateSource.User);
                var groupDomainModels = _MapToDomainMessageTemplates(group, MessageTemplateSource.Organisation);
                var valviRelDomainModels = _MapToDomainMessageTemplates(valvirel, MessageTemplateSource.ValviRel);

                var existing = _messageTemplateCache.LatestValue;
                var existingTemplates = existing.Templates;

                // An empty result for a source, whether failed or genuinely empty, keeps that
                // source's templates from the latest cache value.
                var individualResultOf = individualDomainModels.Length > 0 ? individualDomainModels : existingTemplates.FilterToImmutableArray(_ => _.Source == MessageTemplateSource.User);
                var groupResultOf = groupDomainModels.Length > 0 ? groupDomainModels : existingTemplates.FilterToImmutableArray(_ => _.Source == MessageTemplateSource.Organisation);
                var valviRelResultOf = valviRelDomainModels.Length > 0 ? valviRelDomainModels : existingTemplates.FilterToImmutableArray(_ => _.Source == MessageTemplateSource.ValviRel);

                var mergedCachableItems = individualResultOf.AddRange(groupResultOf).AddRange(valviRelResultOf).OrderBySafe(x => x.Id).ToImmutableArray();

                return TemplateCache<CustomMessageTemplate>.FromServer(success, organisationId, existing.FetchAttemptCount + 1, mergedCachableItems);

            }, null, "Error getting templates from web server");
        }

        /// <summary>
        /// Preset templates are hidden when the organisation turns on HidePresetMessageTemplates.
        /// </summary>
        private bool _IsTemplateEnabled(CustomMessageTemplate template)
        {
            // User and organisation templates always pass; preset templates pass only while
            // HidePresetMessageTemplates is off.
            return template.Source != MessageTemplateSource.ValviRel || !_IsFeatureEnabled(FeatureName.HidePresetMessageTemplates);
        }

        /// <summary>
        /// Null attachments become an empty array. The SNOMED codes are cast to SnomedCode before
        /// mapping.
        /// </summary>
        private ImmutableArray<CustomMessageTemplate> _MapToDomainMessageTemplates(ImmutableArray<MessageTemplateResponse> templates, MessageTemplateSource source)
        {
            return templates.ToImmutableArray(x => CustomMessageTemplate.CreateCustomMessageTemplate(
                x.Id,
                x.Title,
                x.Body,
                _MapToDomainMedicalCodes(x.SnomedCodes?.CastArray<SnomedCode>()),
                source,
                _MapPath(x.Path),
                x.AllowReplyByDefault,
                _MapToDomainAttachments(x.Attachments) ?? ImmutableArray<TemplateAttachment>.Empty));
        }

        /// <summary>
        /// A null response or null Groups yields null, which _GetTemplates treats as failure.
        /// </summary>
        private static ImmutableArray<FloreyMessageTemplate>? _MapFloreyTemplatesResponse(FloreyTemplatesResponse response)
        {
            return response?.Groups?.SelectMany(g => _MapFloreyMessageGroup(g)).ToImmutableArray();
        }

        /// <summary>
        /// A successful response with a null result also counts as failure and yields an empty
        /// array.
        /// </summary>
        private async Task<(ImmutableArray<T>, bool)> _GetTemplates<T>(Func<IApiClient, Task<WrappedHttpResult<ImmutableArray<T>?>>> fnGetTemplates)
        {
            var results = await fnGetTemplates(_apiClient);

            return results.Success && results.Result.HasValue ? (results.Result.Value, true) : (ImmutableArray<T>.Empty, false);
        }

        /// <summary>
        /// Success needs both a successful response and a non-null mapped result; anything else
        /// yields an empty array and false.
        /// </summary>
        private async Task<(ImmutableArray<TModel> models, bool success)> _GetTemplates<TModel, TResponse>(FeatureName feature, Func<IApiClient, Task<WrappedHttpResult<TResponse>>> fnGetTemplates, Func<TResponse, ImmutableArray<TModel>?> fnMap)
        {
            var results = await fnGetTemplates(_apiClient);

            return results.Success && fnMap != null && fnMap(results.Result) != null
                ? (fnMap(results.Result).Value, true)
                : (ImmutableArray<TModel>.Empty, false);
        }

        /// <summary>
        /// Two values count as unchanged only when both are latest, share an organisation and have
        /// templates that match element by element through JSON serialisation. A stale value never
        /// compares as unchanged.
        /// </summary>
        private static bool _IsNoChangeInCache<T>(TemplateCache<T> item1, TemplateCache<T> item2) where T : class
        {
            return item1.IsLatest && item2.IsLatest && item1.OrgId == item2.OrgId
                ? item1.Templates.SequenceEqualsByFunction(item2.Templates, Valvirel.Library.Extensions.JSONHelpers.SerializeAreSame)
                : false;
        }

        private bool _IsFeatureEnabled(FeatureName featureName)
        {
            return _readAppSettings.IsFeatureEnabled(featureName);
        }

        /// <summary>
        /// Returns the given features that the app settings currently report as enabled.
        /// </summary>
        private ImmutableHashSet<FeatureName> _FilterToEnabled(ImmutableArray<FeatureName> features)
        {
            return features.Where(_IsFeatureEnabled).ToImmutableHashSet();
        }

        /// <summary>
        /// This class aims to normalise the fact that ultimately we actually want
        /// this class to be initialised in an asynchronous manner rather than have to rely on the consumer
        /// to invoke and refresh on a very specific order of enabling features.
        /// 
        /// The use of the cache pattern is used in this context to broadly fetch all templates.
        /// 
        /// Subscribriber > MessageTemplateService > ApiClient > WebServer
        /// </summary>
        private class TemplateCache<T>
        {
            /// <summary>
            /// Not latest, with no organisation, so the first refresh never returns early on the
            /// IsLatest check.
            /// </summary>
            public static TemplateCache<T> Initial { get; } = new TemplateCache<T>(false, 0, null, ImmutableArray<T>.Empty);

            /// <summary>
            /// Takes orgId before the attempt count; the constructor takes them the other way
            /// round, and this method reorders them.
            /// </summary>
            public static TemplateCache<T> FromServer(bool isLatest, int orgId, int fetchAttemptCount, ImmutableArray<T> cache)
            {
                return new TemplateCache<T>(isLatest, fetchAttemptCount, orgId, cache);
            }

            private TemplateCache(bool isLatest, int fetchAttemptCount, int? orgId, ImmutableArray<T> templates)
            {
                IsLatest = isLatest;
                FetchAttemptCount = fetchAttemptCount;
                OrgId = orgId;
                Templates = templates;
            }

            public bool IsLatest { get; }

            public int FetchAttemptCount { get; }

            public int? OrgId { get; }

            public ImmutableArray<T> Templates { get; }

            /// <summary>
            /// Keeps the templates and OrgId, so the getters still return the old list during a
            /// refetch. Resets the attempt count to 0, which allows two limited attempts again.
            /// </summary>
            public TemplateCache<T> AsStale()
            {
                return new TemplateCache<T>(false, 0, OrgId, Templates);
            }
        }
    }
}
