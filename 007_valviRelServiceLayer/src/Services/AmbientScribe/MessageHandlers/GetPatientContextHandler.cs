/*
 * Answers a scribe request for the patient currently open in the local medical record system. The
 * handler confirms a live connection, reads the current patient with demographics and the record
 * system type, and asks the ambient scribe service to resolve that patient to an internal
 * identity. A successful lookup becomes an outbound Patient plus the system type name. Each
 * failure path logs and returns a failed response with no patient, and its message is prefixed
 * with "[Scribe][PatientContext] ".
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using Serilog;
using valviRel.Shared.DTO.AmbientScribe;
using System.Threading.Tasks;

using Patient = valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound.Patient;
using valviRel.Shared.DTO.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public sealed class GetPatientContextHandler : ScribeMessageHandlerBase<GetPatientContextRequest, GetPatientContextResponse>, IGetPatientContextHandler
    { 
        IClinicalSystemService _clinicalSystemService;
        private IAmbientScribeService _ambientScribeService;

        public GetPatientContextHandler(IClinicalSystemService clinicalSystemService, IAmbientScribeService ambientScribeService)
        {
            _clinicalSystemService = clinicalSystemService;
            _ambientScribeService = ambientScribeService;
        }

        protected override async Task<GetPatientContextResponse> HandleMessageCore(GetPatientContextRequest message)
        {
            // Returns early, without touching the patient or scribe services, when no local record
            // system connection is active.
            if (!_clinicalSystemService.HasActiveLocalClinicalSystemConnection())
            {
                Log.Information("[Scribe][PatientContext] {message} - {requestId}", "Failed - no connection to EMR", message.RequestId);
                return _MapToFailedGetPatientContextResponse(message.RequestId, "[Scribe][PatientContext] " +"Failed to connect to the medical record, please open or restart the medical record system");
            }
            
            PatientInfo currentPatient = _clinicalSystemService.GetCurrentPatientWithDemographics();

            if (currentPatient == null)
            {
                Log.Information("[Scribe][PatientContext] {message} - {requestId}", "Failed - no patient in EMR", message.RequestId);
                return _MapToFailedGetPatientContextResponse(message.RequestId, "[Scribe][PatientContext] " +"Something went wrong. There is no patient selected in your medical record or the medical record is not open, please select a patient and try again");
            }
    
            // The detected system type is passed to the identity lookup and is also returned as
            // the emr string of a success response.
            PrincipalSystemType currentEmrType = _clinicalSystemService.DetectPrincipalSystemType();
            
            var result = await _ambientScribeService.GetPatientIdentity(currentPatient, currentEmrType);

            var workspaceId = int.Parse(message.WorkspaceId);

            // A null result, or a Success other than true, falls through to the error log and
            // failed response below. The logged InternalId uses null-conditional access, so a null
            // result logs null there.
            if (result?.Success == true)
            {
                var patientInternalId = result.Result.InternalId;
                Log.Information("[Scribe][PatientContext] {message} - {requestId} - {patientInternalId}", "Completed", message.RequestId, patientInternalId);
                return _MapToSuccessGetPatientContextResponse(patientInternalId.Value, currentPatient, currentEmrType, message.RequestId);
            }

            Log.Error("[Scribe][PatientContext] {message} - {requestId} - {patientInternalId}", "Failed - Could not get or add patient identity", message.RequestId, result?.Result?.InternalId);
            return _MapToFailedGetPatientContextResponse(message.RequestId, "[Scribe][PatientContext] " + "Could not retrieve patient");
        }

        private static GetPatientContextResponse _MapToSuccessGetPatientContextResponse(int patientInternalId, PatientInfo patientInfo, PrincipalSystemType principalSystemType, string requestId)
        {
            // Copies display fields from the record's patient. Id is the internal identity number
            // as text (4821 becomes "4821"), not the record system's own id. Dob uses the display
            // form of the date of birth.
            var patient = new Patient
            {
                Id = patientInternalId.ToString(),
                DisplayName = patientInfo.DisplayName,
                Title = patientInfo.Title,
                Age = patientInfo.AgeDisplay,
                Dob = patientInfo.DateOfBirthData.DateDisplay,
                FirstNames = patientInfo.FirstNames,
                Surname = patientInfo.Surname,
                Gender = patientInfo.Gender,
            };
            
            return new GetPatientContextResponse(requestId, AmbientScribeStatus.completed, patient, emr: principalSystemType.ToString());
        }

        private static GetPatientContextResponse _MapToFailedGetPatientContextResponse(string requestId, string errorMessage)
        {
            // A failure carries only the status and error text, with neither patient nor emr.
            return new GetPatientContextResponse(requestId, AmbientScribeStatus.failed, null, null, errorMessage);
        }
    }
}
