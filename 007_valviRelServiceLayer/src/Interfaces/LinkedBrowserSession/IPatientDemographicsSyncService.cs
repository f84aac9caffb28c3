using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    /// <summary>
    /// Queues demographics requests and publishes the result of each fetch.
    /// </summary>
    public interface IPatientDemographicsSyncService : IDisposable
    {
        void Reset();

        void RegisterPatientDemographicsRequest(int workspaceId, PatientIdentity patientId);

        // Needs to be exposed on the interface for Moq to work with it in tests
        IObservable<WrappedResult<MaterialisedPatientDemographics>> ObservePatientDemographicsFetch();
    }
}
