/*
 * Handles a request to sync a patient's demographics. The constructor maps the incoming external
 * identity DTO to a PatientIdentity and builds the reply factory. The work given to
 * ObservableHelpers.CreateSingle on the thread-pool scheduler rejects an identity that did not map
 * with an invalid-input error. Otherwise it registers a demographics request for this workspace
 * and patient with the sync service and replies with a payload-free success.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Models;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateSyncPatientDemographicsHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType
            = WebToNativeMessageType.MutateSyncPatientDemographics;
        
        private readonly IPatientDemographicsSyncService _patientDemographicsSyncService;
        private readonly Shared.Patient.PatientIdentity _patientIdentity;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly int _workspaceId;
        private readonly ISchedulerProvider _schedulerProvider;

        public MutateSyncPatientDemographicsHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
            IPatientDemographicsSyncService patientDemographicsSyncService,
            PatientExternalIdentityDto patientExternalIdentityDto)
        {
            _workspaceId = workspaceId;
            _schedulerProvider = schedulerProvider;
            _patientDemographicsSyncService = patientDemographicsSyncService;
            // Mapping happens at construction, so an exception from the mapper surfaces when the
            // handler is built, not inside the observable; a null result is kept and turned into
            // an error reply later.
            _patientIdentity = PatientIdentityMapper.MapToPatientId(patientExternalIdentityDto);
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.MutateSyncPatientDemographics, requestId, workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
            => ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () =>
            {
                if (_patientIdentity == null)
                    return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");

                // The reply carries no demographics; the success only confirms that this
                // registration call returned for the workspace and patient.
                _patientDemographicsSyncService.RegisterPatientDemographicsRequest(_workspaceId, _patientIdentity);
                return _nativeToWebMessageFactory.CreateSuccessMessage();
            });

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateSyncPatientDemographics;
    }
}
