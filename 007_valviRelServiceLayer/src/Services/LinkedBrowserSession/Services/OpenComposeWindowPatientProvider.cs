/*
 * Relays compose-window patient changes through one shared subject. ChangePatient pushes a patient
 * with SafeOnNext, OpenComposeWindowPatientChanges exposes the subject to subscribers, and Dispose
 * releases it. MutateOpenComposeWindowHandler calls ChangePatient after it loads a patient.
 */
using System;
using System.Reactive.Subjects;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class OpenComposeWindowPatientProvider : IOpenComposeWindowPatientProvider
    {
        public IObservable<PatientThreadPatient> OpenComposeWindowPatientChanges() => _openComposeWindowSubject.SafeObservable();

        public void ChangePatient(PatientThreadPatient patient)
        {
            _openComposeWindowSubject.SafeOnNext(patient);
        }

        public void Dispose()
        {
            _openComposeWindowSubject.Dispose();
        }

        private readonly DisposeSafeSubject<PatientThreadPatient> _openComposeWindowSubject =
            DisposeSafe.CreateSubject<PatientThreadPatient>();
    }
}
