/*
 * Streams fetched patient demographics to the web side for one subscription request. Fetch
 * failures are reported as error messages rather than ending the stream. GetObservableMessages
 * takes the sync service's fetch results, moves them to the ThreadPool scheduler and maps each
 * through _MapToNative. Successful results go through _MapToResponse, which pairs the Valvirel id
 * with demographics converted by PatientDemographics.MapSharedToDto.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribePatientDemographicsHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribePatientDemographics;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPatientDemographicsSyncService _patientDemographicsSyncService;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribePatientDemographicsHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IPatientDemographicsSyncService patientDemographicsSyncService)
        {
            _patientDemographicsSyncService = patientDemographicsSyncService;
            _schedulerProvider = schedulerProvider;

            // The factory binds the request id and workspace id once, so both success and error
            // messages from this subscription carry the same correlation values.
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribePatientDemographics,
                requestId,
                workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            return _patientDemographicsSyncService.ObservePatientDemographicsFetch()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapToNative);
        }

        private NativeToWebMessage _MapToNative(WrappedResult<MaterialisedPatientDemographics> result)
        {
            // A failed result becomes a request-failed error message carrying result.Error, so it
            // is delivered as an ordinary value and later fetches still flow through. Result is
            // read only after Success has been checked.
            if (!result.Success)
            {
                return _nativeToWebMessageFactory.CreateRequestFailedError(result.Error);
            }

            return _nativeToWebMessageFactory.CreateSuccessMessage(subscribePatientDemographics: _MapToResponse(result.Result));
        }

        /// <summary>
        /// Keeps the Valvirel id alongside the mapped demographics so the web side can tell which
        /// materialised patient the data belongs to.
        /// </summary>
        private MaterialisedPatientResponse _MapToResponse(MaterialisedPatientDemographics materialisedPatientDemographics)
            => new MaterialisedPatientResponse(
                materialisedPatientDemographics.ValvirelId,
                PatientDemographics.MapSharedToDto(materialisedPatientDemographics.Demographics));

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribePatientDemographics;
    }
}
