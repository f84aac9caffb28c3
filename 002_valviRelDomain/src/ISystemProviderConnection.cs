/*
 * Connects to the principal clinical system. It detects the system's type, finds its running
 * instances and open time, runs first-time registration, initialises and restarts the connection,
 * and records the organisation and user that were selected. Initialisation progress is reported as
 * InitialisationStage values through two observables: one starts initialisation and the other
 * watches an initialisation already under way.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

using Valvirel.Library.Extensions;

using valviRel.Shared.Classes;

namespace valviRel.Domain
{
    public interface ISystemProviderConnection
    {
        PrincipalSystemType DetectPrincipalSystemType();

        DateTime? GetPrincipalSystemInstanceOpenTime();

        bool IsPrincipalSystemOpenAndLoaded();

        IPrincipalSystemInstances GetPrincipalSystemInstances();

        ImmutableArray<(PrincipalSystemType PrincipalSystemType, IPrincipalSystemInstances PrimarySystemInstances)> GetAllSystemInstances();

        InitialRegistrationResult TryFirstTimeRegisterRoutine();

        Task<Result> RestartSystemProvider();

        IObservable<InitialisationStage> InitialiseSystem();

        IObservable<InitialisationStage> ObserveExistingInitialise(bool withInitialValue);

        IObservable<ProviderStateChange> GetObservableStateChanges();

        IObservable<bool> ObserveOpenState();

        void RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, ImmutableArray<Feature> features, bool tryConnectToLocalSystems);
    }
}
