using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Interfaces
{
    /// <summary>
    /// Keeps the signed-in clinical-system user and the connected organisation in step with this
    /// app.
    /// </summary>
    public interface IPrincipalSystemSyncService
    {
        /// <summary>
        /// Observables may not emit until BeginSync has been called.
        /// </summary>
        void BeginSync();

        IObservable<ConnectedOrganisation> GetObservableOrganisationConnection();

        IObservable<LoggedInUserContext> GetObservableUserPrincipalChangedWithoutLogout();

        /// <summary>
        /// Returns a observable of a value tupil consisting of whether the observed change is caused by an valvirel logout and the new user context
        ///
        /// IsFromValviRelLogout is true when:
        /// - user logs out of valviRel, but not out of the EMR (changes to no user)
        /// - valviRel detects a new user in the EMR who isn't already logged into valviRel and automatically starts the handover process
        ///  IsFromValviRelLogout is false when:
        /// - user manually logs out of the EMR (changes to no user)
        /// - another valviRel user has just logged onto the EMR (changes to other user)
        /// </summary>
        IObservable<(bool IsLoggingOut, LoggedInUserContext NewUserContext)> GetObservablePrincipalUserChangedWithoutValvirelLogout();

        /// <summary>
        ///   We call manually before triggering logins/handover
        /// </summary>
        void MarkUserObservedLoginChange(LoggedInUserContext context, bool isLoggingOut);

        IObservable<ValviRelOrganisation> GetObservableManualOrgChanges();

        /// <summary>
        /// The timeout limits how long the connection attempt waits.
        /// </summary>
        Task ManuallyConnectToOrganisationAsync(ValviRelOrganisation organisation, TimeSpan timeout);
    }
}
