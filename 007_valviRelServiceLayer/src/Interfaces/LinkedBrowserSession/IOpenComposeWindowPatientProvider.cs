using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    /// <summary>
    /// A very basic service that provides push notifications to locations where external requests need to tell the UI
    /// that the compose window has been opened, potentially changing context.
    /// </summary>
    public interface IOpenComposeWindowPatientProvider : IDisposable
    {
        /// <summary>
        /// Emits each patient passed to ChangePatient.
        /// </summary>
        IObservable<PatientThreadPatient> OpenComposeWindowPatientChanges();

        /// <summary>
        /// Called after the compose patient has been loaded and before the web side gets its
        /// success reply.
        /// </summary>
        void ChangePatient(PatientThreadPatient patient);
    }
}
