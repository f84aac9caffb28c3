using System;
using System.IO;
using System.Linq;

using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

using valviRel.Shared.Xml;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem
    {
        /// <summary>
        /// Sends one request on the registration stream (before the connection data is cached) and
        /// reads its one-line reply; the request is handed back so the reply can be checked against it.
        /// </summary>
        private (string text, bool isTimeout, TRequest request) _SendRequest<TRequest>(TRequest request, string deviceId, string apiKey, Stream stream)
            where TRequest : ClientIntegrationRequest
        {
            var (raw, timedOut) = _GetRawResponse(request, stream, apiKey, deviceId, _ReadResponse<TRequest>);
            return (raw, timedOut, request);
        }

        /// <summary>
        /// The registered organisation, registering first if needed; fails when the practice asked
        /// for is not the one registered.
        /// </summary>
        private SystemProviderResult<SystmOneOrganisation> GetOrganisationData(string nationalCode)
        {
            return _PerformRegisteredWithLock(data => SystemProviderResult.Create(data.Organisation), _MapRegistrationFailure<SystmOneOrganisation>, nationalCode);
        }
    
        /// <summary>
        /// Books the slot for the patient in the slot's clinic. A record the user has open is
        /// written with LeaveRecordOpen; a slot whose type was scraped without its embargo prefix
        /// is looked up again to book it under its type in SystmOne.
        /// </summary>
        private Result _BookAppointment(PatientIdentity patientIdentifier, BookableAppointmentSlot bookableSlot, ClientIntegrationRequestFunctionParametersIdentity identity,
            string nationalCode, string bookingNote, bool hasScrapeEmbargoedFeatureFlag)
        {
            string userName = bookableSlot.Clinicians?.FirstOrDefault();
            double durationMins = bookableSlot.Duration?.TotalMinutes ?? 0;

            Result Create(string slotType, string clinicType)
            {
                var result = _CreateAppointment(patientIdentifier, identity, userName, bookableSlot.SiteName, clinicType, bookableSlot.Time, durationMins, slotType, bookingNote, nationalCode, false);
                return !result.Success && result.Error == _patientCurrentlyOpenErrorMessage
                    ? _CreateAppointment(patientIdentifier, identity, userName, bookableSlot.SiteName, clinicType, bookableSlot.Time, durationMins, slotType, bookingNote, nationalCode, true)
                    : result;
            }

            var booked = Create(bookableSlot.SlotType, null);
            if (booked.Success || !hasScrapeEmbargoedFeatureFlag || booked.Error?.StartsWith(_failedToFindMatchingSlotErrorMessageStart) != true)
            {
                return booked;
            }

            var clinics = _GetAppointmentSlotsResponse(bookableSlot.Time, bookableSlot.Time.AddMinutes(Math.Max(durationMins, 1)), userName, bookableSlot.SiteName, null, nationalCode);
            if (!clinics.Success)
            {
                return booked;
            }

            var match = clinics.Result
                .SelectMany(clinic => clinic.Slots.Where(x => x != null).Select(slot => (clinic, slot)))
                .FirstOrDefault(x => x.slot.StartTime == bookableSlot.Time && _RemoveEmbargoPrefix(x.slot.SlotType, true) == bookableSlot.SlotType);
            return match.slot == null ? booked : Create(match.slot.SlotType, match.clinic.ClinicType);
        }

        /// <summary>SystmOne demographics; SystmOne gives no registration details.</summary>
        private sealed class SystmOneDemographicsWithRegistration : IPatientDemographicsWithRegistration
        {
            public SystmOneDemographicsWithRegistration(IPatientDemographics patientDemographics) => PatientDemographics = patientDemographics;
            public IPatientDemographics PatientDemographics { get; }
            public PatientRegistration PatientRegistration => null;
        }
    }
}
