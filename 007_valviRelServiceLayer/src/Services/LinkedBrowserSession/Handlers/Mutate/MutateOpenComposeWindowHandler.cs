/*
 * Handles a web request to open the compose window for a patient. GetObservableMessages runs
 * _PerformOpenComposeWindow on the thread-pool scheduler through
 * ObservableHelpers.CreateSingleAsync. That method maps the external identity, loads or creates
 * the patient thread patient through IPatientThreadService, and pushes it into
 * IOpenComposeWindowPatientProvider for the UI. It then emits one reply built by
 * NativeToWebMessageFactory. An invalid identity produces an invalid-input error and a failed load
 * produces a request-failed error; in both cases the provider is not told.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateOpenComposeWindowHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateOpenComposeWindow;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly PatientExternalIdentityDto _patientExternalIdentityDto;
        private readonly IOpenComposeWindowPatientProvider _openComposeWindowPatientProvider;
        private readonly IPatientThreadService _patientThreadService;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        /// <summary>
        /// The request id and workspace id are used only to build the reply factory, so every reply
        /// is tagged with them.
        /// </summary>
        public MutateOpenComposeWindowHandler(Guid requestId,
                                              int workspaceId,
                                              ISchedulerProvider schedulerProvider,
                                              IPatientThreadService patientThreadService,
                                              PatientExternalIdentityDto patientExternalIdentityDto,
                                              IOpenComposeWindowPatientProvider openComposeWindowPatientProvider)
        {
            _schedulerProvider = schedulerProvider;
            _patientThreadService = patientThreadService;
            _patientExternalIdentityDto = patientExternalIdentityDto;
            _openComposeWindowPatientProvider = openComposeWindowPatientProvider;
            _nativeToWebMessageFactory =
                new NativeToWebMessageFactory(WebToNativeMessageType.MutateOpenComposeWindow, requestId, workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            return ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool, _PerformOpenComposeWindow);
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateOpenComposeWindow;

        private async Task _PerformOpenComposeWindow(IObserver<NativeToWebMessage> obs)
        {
            var patientIdentity = PatientIdentityMapper.MapToPatientId(_patientExternalIdentityDto);
            // A null mapping means the external identity could not be turned into a patient id;
            // the reply is an invalid-input error and no lookup runs.
            if (patientIdentity == null)
            {
                obs.OnNext(_nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient"));
                return;
            }

            // Passes null as the fallback value and an Error-level log message; a null result
            // takes the request-failed branch below.
            var composePatient = await PerformSafe.PerformTask(
                () => _patientThreadService.GetCreatePatientThreadPatient(patientIdentity),
                null,
                "Could not load patient for open compose window request",
                LogEventLevel.Error);

            if (composePatient == null)
            {
                Log.Warning("Could not create patient when opening compose");
                obs.OnNext(_nativeToWebMessageFactory.CreateRequestFailedError());
                return;
            }

            // The provider is updated only after a patient is obtained, and before the success
            // reply is sent.
            _openComposeWindowPatientProvider.ChangePatient(composePatient);

            obs.OnNext(_nativeToWebMessageFactory.CreateSuccessMessage());
        }
    }
}
