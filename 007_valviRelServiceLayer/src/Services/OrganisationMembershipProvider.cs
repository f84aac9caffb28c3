/*
 * Keeps the signed-in user's approved organisation memberships and practice groups as latest-value
 * streams. From each membership it derives two sets: the organisations in any practice group, and
 * those that have just left one. Nothing subscribes until BeginSync evaluates the lazy
 * initialiser. After that, a change of current organisation or user, or a refetch tick, fetches
 * memberships from the API on the thread pool and publishes the result. Each published membership
 * recomputes the practice-group set, and the difference from the previous set is published as
 * removed organisations. Dispose releases the subscriptions only if they were created, then
 * disposes the subjects.
 */
namespace valviRel.ServiceLayer.Services
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Valvirel.Desktop.PublicDto;
    using Valvirel.Library.Extensions;
    using Entities;
    using Interfaces;
    using Serilog;
    using Shared.Classes;
    using Shared.DTO;
    using UserOrganisationMembership = Entities.UserOrganisationMembership;

    public class OrganisationMembershipProvider : IOrganisationMembershipProvider
    {
        private readonly IApiClient _apiClient;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IIdentityProvider _identityProvider;
        /// <summary>
        /// Holds the combined subscription built by _CreateSubscriptions; it is created only when
        /// BeginSync evaluates it.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyInitialise;

        /// <summary>
        /// Ticks request a fresh fetch, but they take effect only once _CreateSubscriptions has
        /// subscribed to this subject.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _refetchMemberships = DisposeSafe.CreateSubject<Unit>();

        private readonly LatestValueObservable<UserOrganisationMembership> _subjectOrganisationMembership;

        /// <summary>
        /// Compared with SetEquals, so an update containing the same organisations counts as the
        /// same value even when it is a different set instance.
        /// </summary>
        private readonly LatestValueObservable<ImmutableHashSet<OrgId>> _subjectOrgsInPracticeGroups =
            LatestValueObservable.Create(ImmutableHashSet<OrgId>.Empty, (existing, update) => existing.SetEquals(update));

        /// <summary>
        /// Holds the organisations dropped by the most recent membership update; no comparer is
        /// given here.
        /// </summary>
        private readonly LatestValueObservable<ImmutableHashSet<OrgId>> _subjectOrgsInPracticeGroupsRemoved =
            LatestValueObservable.Create(ImmutableHashSet<OrgId>.Empty);

        public OrganisationMembershipProvider(IApiClient apiClient, ISchedulerProvider schedulerProvider, IIdentityProvider identityProvider)
        {
            _apiClient = apiClient;
            _schedulerProvider = schedulerProvider;
            _identityProvider = identityProvider;
            
            var ofInitialised = new UserOrganisationMembership(ImmutableArray<UserOrganisationMembership.MemberOrganisation>.Empty, ImmutableArray<UserOrganisationMembership.PracticeGroup>.Empty);
            // Starts from empty memberships and practice groups, so LatestValue is never null
            // before the first fetch. Updates are compared with the previous value through their
            // serialised JSON.
            _subjectOrganisationMembership = LatestValueObservable.Create(ofInitialised, JSONHelpers.SerializeAreSame);
            _lazyInitialise = LazyHelper.Create(_CreateSubscriptions, true);
        }

        public void Dispose()
        {
            _lazyInitialise.IfCreatedDo(x => x.Dispose());
            _refetchMemberships.Dispose();
            _subjectOrganisationMembership.Dispose();
            _subjectOrgsInPracticeGroups.Dispose();
            _subjectOrgsInPracticeGroupsRemoved.Dispose();
        }

        private IDisposable _CreateSubscriptions()
        {
            // CombineLatest emits the current organisation whenever either the organisation or the
            // user changes, once both have produced a value. The user value itself is discarded.
            var subscriptionUserOrgMemberships = _identityProvider.GetObservableOrganisation()
                                                                  .CombineLatest(_identityProvider.GetObservableUser(), (currentOrg, _) => currentOrg)
                                                                  .SubscribeAsync(_schedulerProvider.ThreadPool, _GetUserOrgMemberships);

            var subscriptionRefetchMemberships = _refetchMemberships.SafeObservable()
                                                                    .WhereNotNull()
                                                                    .Select(_ => _identityProvider.GetOrganisation())
                                                                    .SubscribeAsync(_schedulerProvider.ThreadPool, _GetUserOrgMemberships);

            // Each published membership recomputes the practice-group sets.
            var subscriptionMembershipUpdates = _subjectOrganisationMembership.GetObservable()
                                                                              .Subscribe(_SetPracticeGroupTeams);

            return DisposableExtensions.Combine(subscriptionUserOrgMemberships, subscriptionRefetchMemberships, subscriptionMembershipUpdates);
        }
        
        private async Task _GetUserOrgMemberships(OrganisationIdentity currentOrg)
        {
            var wr = await _apiClient.GetUserOrganisationMembershipWithResponse(true);
            
            // On a failed call or missing Organisations, nothing is published, so subscribers keep
            // the last membership they received.
            if (wr.Success == false || wr.Result.Organisations.HasValue == false)
                return;
            
            var organisations = _SelectMemberOrganisations(wr.Result.Organisations.Value, currentOrg);
            var practiceGroups = _SelectPracticeGroups(wr.Result.PracticeGroups);
            var dto = new UserOrganisationMembership(organisations, practiceGroups);
            _subjectOrganisationMembership.Update(dto);
        }
        
        /// <summary>
        /// An organisation counts as in a practice group when it has any practice-group link.
        /// Example: the previous set is {A,B} and the new linked orgs are {B,C}. Then {A} is
        /// published as removed, and {B,C} becomes the current set.
        /// </summary>
        private void _SetPracticeGroupTeams(UserOrganisationMembership orgMem)
        {
            var updated = orgMem.Organisations
                                .Where(mo => mo.PracticeGroupLinks.Any())
                                .Select(mo => OrgId.Create(mo.Organisation.Id))
                                .ToImmutableHashSetSafe();

            _subjectOrgsInPracticeGroups.UpdateFromExisting(current =>
            {
                var removed = current.RemoveRange(updated);
                // The removed set is published inside the update callback, before the new set is
                // stored.
                _subjectOrgsInPracticeGroupsRemoved.Update(removed);
                return updated;
            });
        }

        public void BeginSync()
        {
            _lazyInitialise.Evaluate();
        }

        /// <summary>
        /// Each call also ticks a refetch, so obtaining the stream triggers a fresh fetch once
        /// subscriptions exist.
        /// </summary>
        public IObservable<UserOrganisationMembership> GetObservableOrganisations()
        {
            _refetchMemberships.TickUnit();
            return _subjectOrganisationMembership.GetObservable();
        }

        public UserOrganisationMembership.MemberOrganisation GetOrganisationMembership(int organisationId)
        {
            // Searches only the approved organisations in the latest value and returns default
            // when the id is absent.
            return _subjectOrganisationMembership.LatestValue.Organisations.FirstOrDefault(x => x.Organisation.Id == organisationId);
        }

        public IObservable<ImmutableHashSet<OrgId>> GetObservableOrganisationsInAnyPracticeGroup()
        {
            return _subjectOrgsInPracticeGroups.GetObservable();
        }

        public IObservable<ImmutableHashSet<OrgId>> GetObservableOrganisationsRemovedFromAnyPracticeGroup()
        {
            // Empty removal sets are filtered out, including the initial empty value, so
            // subscribers see only real removals.
            return _subjectOrgsInPracticeGroupsRemoved.GetObservable().Where(x => x.Any());
        }

        public bool IsOrganisationInAnyPracticeGroup(OrgId orgId)
        {
            return _subjectOrgsInPracticeGroups.LatestValue.Any(x => x.EqualsSafe(orgId));
        }

        public void RefetchUserOrganisationMemberships()
        {
            _refetchMemberships.TickUnit();
        }

        /// <summary>
        /// Memberships may have changed while the hub was offline, so they are fetched again
        /// each time it comes online.
        /// </summary>
        public void SetIsOnline(bool isOnline)
        {
            if (isOnline) RefetchUserOrganisationMemberships();
        }

        private static ImmutableArray<UserOrganisationMembership.MemberOrganisation> _SelectMemberOrganisations(
            ImmutableArray<Valvirel.Desktop.PublicDto.UserOrganisationMembership.MemberOrganisation> orgMembershipOrganisations,
            OrganisationIdentity current)
        {
            // Entries without an organisation are dropped, and only Approved
            // memberships are kept; IsCurrent marks the organisation matching the signed-in one.
            return orgMembershipOrganisations
                   .Where(o => o?.Organisation != null)
                   .Where(x => x.Status == OrganisationUserApprovalStatus.Approved)
                   .Select(o => new UserOrganisationMembership.MemberOrganisation(o.Organisation, o.Status, o.Role, o.Organisation.Id == current.ValviRelId, o.PracticeGroupLinks))
                   .ToImmutableArray();
        }

        /// <summary>
        /// Only each practice group's Id and Name are carried into the entity.
        /// </summary>
        private static ImmutableArray<UserOrganisationMembership.PracticeGroup> _SelectPracticeGroups(
            ImmutableArray<Valvirel.Desktop.PublicDto.UserOrganisationMembership.PracticeGroup> practiceGroups)
        {
            return practiceGroups
                   .Select(pg => new UserOrganisationMembership.PracticeGroup(pg.Id, pg.Name))
                   .ToImmutableArray();
        }
    }
}
