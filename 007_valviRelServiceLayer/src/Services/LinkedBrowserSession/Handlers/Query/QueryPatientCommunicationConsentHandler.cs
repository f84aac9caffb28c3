/*
 * Answers a web-side query for a patient's email and SMS communication consent. The constructor
 * maps the inbound external identity to a PatientIdentity and prepares a message factory for this
 * request. When GetObservableMessages runs, it reads the consent record from the patient provider.
 * It returns either a success message holding the mapped response, or an invalid-input or
 * request-failed error. The mapping chain runs _MapToResponse, then _MapConsentMethod for each
 * channel, then _MapCommunicationContentType for each code.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query
{
    public class QueryPatientCommunicationConsentHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.QueryPatientCommunicationConsent;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly PatientIdentity _patientIdentity;

        public QueryPatientCommunicationConsentHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider, IPatientProvider patientProvider, PatientExternalIdentityDto patientExternalIdentityDto)
        {
            // The identity is mapped once, in the constructor, and a null result is not rejected
            // here; it is reported as an error only when the messages are produced.
            _patientIdentity = PatientIdentityMapper.MapToPatientId(patientExternalIdentityDto);
            _schedulerProvider = schedulerProvider;
            _patientProvider = patientProvider;
            // The factory receives the message type, request id and workspace id once, so the
            // create calls below pass only their payload or error text.
            _nativeToWebMessageFactory =
                new NativeToWebMessageFactory(WebToNativeMessageType.QueryPatientCommunicationConsent, requestId,
                    workspaceId);
        }



        /// <summary>
        /// The lambda is handed to ObservableHelpers.CreateSingle together with the thread-pool
        /// scheduler, and each run returns exactly one message: an error or a success.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () =>
            {
                // With no usable identity the provider is never called, and the caller gets an
                // invalid-input error instead.
                if (_patientIdentity == null)
                {
                    return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");
                }

                // The returned wrapper exposes Success and Result; Result is read only on the
                // success branch.
                var consentRecord = _patientProvider.GetConsentRecord(_patientIdentity);

                // The mapped response fills the sixth payload slot of CreateSuccessMessage, so the
                // five nulls before it leave the earlier slots empty.
                return consentRecord.Success
                    ? _nativeToWebMessageFactory.CreateSuccessMessage(null, null, null, null, null,
                        _MapToResponse(consentRecord.Result))
                    : _nativeToWebMessageFactory.CreateRequestFailedError();
            }, true);

        public WebToNativeMessageType MessageType => WebToNativeMessageType.QueryPatientCommunicationConsent;

        /// <summary>
        /// Translates between two enums that share member names. A value outside the four listed
        /// throws ArgumentOutOfRangeException from inside the mapping lambda, not as an error
        /// message.
        /// </summary>
        private Dto.Outbound.ConsentCommunicationContentType _MapCommunicationContentType(
            valviRel.Shared.MedicalRecord.ConsentCommunicationContentType type)
        {
            return type switch
            {
                valviRel.Shared.MedicalRecord.ConsentCommunicationContentType.All => Dto.Outbound.ConsentCommunicationContentType.All,
                valviRel.Shared.MedicalRecord.ConsentCommunicationContentType.TestResults => Dto.Outbound.ConsentCommunicationContentType.TestResults,
                valviRel.Shared.MedicalRecord.ConsentCommunicationContentType.Clinical => Dto.Outbound.ConsentCommunicationContentType.Clinical,
                valviRel.Shared.MedicalRecord.ConsentCommunicationContentType.NonClinical => Dto.Outbound.ConsentCommunicationContentType.NonClinical,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Keeps the channel's overall consent flag and builds one outbound code per source code,
        /// in source order, carrying content type, term text, its own consent flag and date. For
        /// example, two source codes give a two-element immutable array.
        /// </summary>
        private CommunicationMethodConsent _MapConsentMethod(CommunicationConsent communicationConsent)
        {
            return new CommunicationMethodConsent(communicationConsent.HasConsented,
                communicationConsent.Codes.Select(code => new Dto.Outbound.ConsentMedicalCode(
                    _MapCommunicationContentType(code.CommunicationContentType), code.CodeTerm.Term,
                    code.HasConsented,
                    code.Date)).ToArray().ToImmutableArray());
        }

        /// <summary>
        /// Email and SMS consent are mapped separately by the same rules, and each becomes its own
        /// named part of the response.
        /// </summary>
        private PatientCommunicationConsentResponse _MapToResponse(IConsentRecord consentRecord)
        {
            return new PatientCommunicationConsentResponse(
                emailConsent: _MapConsentMethod(consentRecord.EmailConsent),
                smsConsent: _MapConsentMethod(consentRecord.SmsConsent));

        }


    }
}
