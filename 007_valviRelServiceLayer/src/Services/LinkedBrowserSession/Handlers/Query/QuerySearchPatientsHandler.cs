using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.MedicalRecord;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query {
    /// <summary>
    /// mediates between the outbox pattern and the service which searches
    /// patient demographics in the clinical system
    /// </summary>
    public class QuerySearchPatientsHandler : IRequestHandler {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.QuerySearchPatients;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly SearchPatientsRequest _request;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public QuerySearchPatientsHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService,
            SearchPatientsRequest request
        ) {
            _schedulerProvider = schedulerProvider;
            _clinicalSystemService = clinicalSystemService;
            _request = request;
            _nativeToWebMessageFactory =
                new NativeToWebMessageFactory(_webToNativeMessageType, requestId,
                    workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            ObservableHelpers.CreateSingle(
                _schedulerProvider.ThreadPool,
                _Handle);

        private NativeToWebMessage _Handle() {
            var supportedSearch = _clinicalSystemService.GetSupportedSearchType();

            SearchParams searchParams;
            switch (supportedSearch) {
                case SearchType.QueryString:
                    searchParams = new SearchParamsQuery(_request.SearchTerm);
                    break;
                case SearchType.Structured:
                    searchParams =
                        new SearchParamsStructured(_request.NhsNumber, _request.FirstName, _request.LastName);
                    break;
                case SearchType.Pds:
                    var dob = _request.DateOfBirth?.TryParseDateTime("yyyy-MM-dd");
                    if (!dob.HasValue) {
                        return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid date of birth");
                    }
                    searchParams = new SearchParamsPds(_request.NhsNumber, dob.Value);
                    break;
                default:
                    return _nativeToWebMessageFactory.CreateMedicalRecordNotSupportedError();
            }

            var result = _clinicalSystemService.SearchPatientDemographics(searchParams);
            return _MapNativeMessage(result);
        }

        private NativeToWebMessage _MapNativeMessage(
            WrappedResult<System.Collections.Immutable.ImmutableArray<IPatientDemographics>> result) =>
            !result.Success
                ? _nativeToWebMessageFactory.CreateMedicalRecordError(result.Error)
                : _nativeToWebMessageFactory.CreateSuccessMessage(null, null, null, null, new SearchPatientResponse
                    (result.Result.ToImmutableArray(Dto.Outbound.PatientDemographics.MapSharedToDto)));

        public WebToNativeMessageType MessageType { get => WebToNativeMessageType.QuerySearchPatients; }
    }
}
