/*
 * Declares a provider of the user's organisation memberships. It offers a sync start, a refetch,
 * an online flag and lookup of one membership by integer id, plus observables of all memberships
 * and of practice-group inclusion and removal as OrgId sets.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IOrganisationMembershipProvider
    {
        void BeginSync();
        UserOrganisationMembership.MemberOrganisation GetOrganisationMembership(int organisationId);
        IObservable<UserOrganisationMembership> GetObservableOrganisations();
        IObservable<ImmutableHashSet<OrgId>> GetObservableOrganisationsInAnyPracticeGroup();
        IObservable<ImmutableHashSet<OrgId>> GetObservableOrganisationsRemovedFromAnyPracticeGroup();
        /// <summary>
        /// A synchronous check that pairs with the practice-group set observable.
        /// </summary>
        bool IsOrganisationInAnyPracticeGroup(OrgId orgId);
        void RefetchUserOrganisationMemberships();
        void SetIsOnline(bool isOnline);
    }
}
