/*
 * Derives narrower observable streams from an identity provider: the user's authorisation status,
 * the organisation id once the user's approval status is Approved, and the organisation's
 * ValviRelId. Each one maps a provider stream down to a single value and passes it through
 * DistinctUntilChangedStruct.
 */
using System;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;

namespace valviRel.ServiceLayer.Services
{
    public static class IdentityServiceExtensions
    {
        public static IObservable<AuthorisedStatus> GetObservableAuthStatus(this IIdentityProvider provider)
        {
            return provider.GetObservableUserState()
                .Select(x => x.AuthorisedStatus)
                .DistinctUntilChangedStruct();
        }

        public static IObservable<int> GetObservableApprovedOrganisationId(
            this IIdentityProvider provider,
            bool withInitialValue = true)
        {
            // An id gets past this filter only when it is present and its status is Approved, so
            // WhereHasValue then only turns the non-null int? into the int this method returns.
            return provider
                .GetObservableOrganisationStatus(withInitialValue)
                .Where(x =>
                    x.OrgId.HasValue && x.Status == Shared.DTO.OrganisationUserApprovalStatus.Approved
                )
                .Select(x => x.OrgId)
                .WhereHasValue()
                .DistinctUntilChangedStruct();
        }

        /// <summary>
        /// withInitialValue is handed unchanged to the provider's organisation stream.
        /// </summary>
        public static IObservable<int> GetObservableOrganisationId(
            this IIdentityProvider provider,
            bool withInitialValue = true)
        {
            // Organisations without a ValviRelId are skipped rather than emitted as null.
            return provider.GetObservableOrganisation(withInitialValue)
                .Select(x => x.ValviRelId)
                .WhereHasValue()
                .DistinctUntilChangedStruct();
        }
    }
}
