/*
 * Saves scribe consultation output into the patient record open in the local clinical system.
 * Three gates must pass, in order: an active record connection, a selected patient, and a match
 * between that patient and the request's PatientId. The ambient scribe service then writes, using
 * the detected system type, a settings feature flag and the value produced by the match. Each
 * outcome is logged through a shared helper and becomes a completed or failed response. Exceptions
 * inside the try block are logged with redacted consultation items and returned as failures.
 */
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers;

public class SaveToRecordHandler : ScribeMessageHandlerBase<SaveToRecordRequest, SaveToRecordResponse>, ISaveToRecordHandler
{
    private IClinicalSystemService _clinicalSystemService;
    private IAmbientScribeService _ambientScribeService;
    private ISettingsService _settingsService;

    public SaveToRecordHandler(IClinicalSystemService clinicalSystemService, IAmbientScribeService ambientScribeService, ISettingsService settingsService)
    {
        _clinicalSystemService = clinicalSystemService;
        _ambientScribeService = ambientScribeService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Delegates directly to the write routine, whose try/catch turns errors raised inside its try
    /// block into failed responses.
    /// </summary>
    protected override async Task<SaveToRecordResponse> HandleMessageCore(SaveToRecordRequest request)
    {
        return await _WriteToRecord(request);
    }
    
    private async Task<SaveToRecordResponse> _WriteToRecord(SaveToRecordRequest request)
    {
        // The connection check runs outside the try block, so an exception from this call is not
        // caught here and propagates to the caller.
        var hasActiveConnectionToEmr = _clinicalSystemService.HasActiveLocalClinicalSystemConnection();

        try
        {
            if (!hasActiveConnectionToEmr)
            {
                _LogScribeSaveToRecord(LogEventLevel.Information, request, "No EMR connection");
                return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.failed, message: "Failed to connect to the medical record, please open or restart the medical record system");
            }
            
            var currentPatient = _clinicalSystemService.GetCurrentPatientWithDemographics();

            if (currentPatient == null)
            {
                _LogScribeSaveToRecord(LogEventLevel.Information, request, "No patient selected in EMR");
                return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.failed, message: "Something went wrong. There is no patient selected in your medical record or the medical record is not open, please select a patient and try again");
            }

            var currentEmrType = _clinicalSystemService.DetectPrincipalSystemType();

            PatientIdentity currentPatientWithInternalId = currentPatient.PatientIdentity;

            // Compares the record's current patient identity with the PatientId the scribe sent,
            // so a note for one patient is not saved against whichever patient is now open. On a
            // mismatch, the service's own Error text is returned to the caller.
            var patientMatchResult = await _ambientScribeService.PatientMatches(currentPatientWithInternalId, request.PatientId);
            
            if (!patientMatchResult.Success)
            {
                _LogScribeSaveToRecord(LogEventLevel.Warning, request, "Attempted to write to record for a patient that is not the current patient in EMR");
                return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.failed, message: patientMatchResult.Error);
            }
            
            // The consultation-type feature flag is read at save time, so a settings change applies to the
            // next save without a restart.
            var writeToRecordResult = await _ambientScribeService.WriteToRecord(currentPatientWithInternalId, request, currentEmrType, _settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.EnableConsultationTypeDescriptionForScribe), patientMatchResult.Result.Value);

            if (writeToRecordResult.Success)
            {
                _LogScribeSaveToRecord(LogEventLevel.Information, request, "Successfully saved to record");
                return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.completed, null);
            }

            _LogScribeSaveToRecord(LogEventLevel.Error, request, $"Failed to write to record: {writeToRecordResult.Error}");
            return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.failed, message: writeToRecordResult.Error);
        }
        catch (Exception exception)
        {
            // The consultation items are redacted before logging, so only their redacted form is
            // attached to the error entry.
            var redactedConsultationItems = _ambientScribeService.GetScribeRedactedConsultationItems(request.ConsultationItems);
            
            // Passing true to ForContext destructures the redacted items, so they are logged as a
            // structured object rather than as ToString text.
            Log.ForContext("RedactedConsultationItems", redactedConsultationItems, true).Error(exception, "[Scribe][SaveToRecord] {message} - RequestId: {requestId}, ConsultationId: {consultationId}, PatientId: {patientId}", "An error occurred whilst saving to record", request.RequestId, request.ConsultationId, request.PatientId);
                  
            // The exception's message goes into the response text shown to the caller, while the
            // full exception goes only to the log.
            return new SaveToRecordResponse(request.RequestId, AmbientScribeStatus.failed, message: $"An error occurred whilst saving to record: {exception.Message}. Please contact our support team");
        }
    }
    
    /// <summary>
    /// Every outcome uses one message template, so all save attempts can be searched by RequestId,
    /// ConsultationId and PatientId; only the level and the message vary.
    /// </summary>
    private static void _LogScribeSaveToRecord(LogEventLevel level, SaveToRecordRequest request, string message)
    {
        Log.Write(level, "[Scribe][SaveToRecord] {message} - RequestId: {requestId}, ConsultationId: {consultationId}, PatientId: {patientId}", message, request.RequestId, request.ConsultationId, request.PatientId);
    }
}
