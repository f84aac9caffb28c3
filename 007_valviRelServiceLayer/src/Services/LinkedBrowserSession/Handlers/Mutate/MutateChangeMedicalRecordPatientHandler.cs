/*
 * Switches the patient open in the clinical system to the one named in the web page's request and
 * replies with one outcome message. On the thread pool, the request's external identity is mapped
 * to a patient id. A null mapping gives an invalid-input error. A SwapPatientState other than
 * Success gives a medical-record error, and only Success gives a success reply.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

public class MutateChangeMedicalRecordPatientHandler : IRequestHandler
{
    private const WebToNativeMessageType _webToNativeMessageType =
        WebToNativeMessageType.MutateChangeMedicalRecordPatient;

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IClinicalSystemService _clinicalSystemService;
    private readonly PatientIdentityRequest _request;
    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

    public MutateChangeMedicalRecordPatientHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
        IClinicalSystemService clinicalSystemService, PatientIdentityRequest request)
    {
        _schedulerProvider = schedulerProvider;
        _clinicalSystemService = clinicalSystemService;
        _request = request;
        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    public IObservable<NativeToWebMessage> GetObservableMessages()
    {
        return ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () =>
        {
            // Mapping returns null when the external identity cannot be turned into a patient, and
            // that case is rejected before the clinical system is touched.
            var patient = PatientIdentityMapper.MapToPatientId(_request.PatientExternalIdentityDto);

            if (patient == null)
            {
                return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");
            }

            var swapPatientState = _clinicalSystemService.SwapPatientInSystemProvider(patient);

            if (swapPatientState != SwapPatientState.Success)
            {
                // The failed state's description becomes the error text, so each non-Success state
                // reaches the web page with its own message.
                return _nativeToWebMessageFactory.CreateMedicalRecordError(swapPatientState.GetDescription());
            }

            return _nativeToWebMessageFactory.CreateSuccessMessage();
        });
    }

    public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateChangeMedicalRecordPatient;
}
