/*
 * Adapts the Vision partner API proxy client to the provider's result types for login, logout,
 * demographics, patient search, record writes and record documents. Each public call builds a
 * request DTO, calls the proxy and resolves the result with GetAwaiterResult. If the response is
 * unsuccessful, it returns a failed result with Error state, the proxy's error text and the
 * VisionPartnerApiError message type. On success it maps the DTOs into domain objects. The only
 * state held is the two injected dependencies.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto.MedicalRecord;
using valviRel.GpClinicalSystem.PublicDto.PatientDemographics;
using valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.SystemProvider.INPS.PartnerApi
{
    public class VisionPartnerApiWrapper : IVisionPartnerApiWrapper
    {
        private readonly ISystemCalls _systemCalls;
        private readonly IVisionPartnerApiProxyClient _proxyClient;

        public VisionPartnerApiWrapper(ISystemCalls systemCalls, IVisionPartnerApiProxyClient proxyClient)
        {
            _systemCalls = systemCalls;
            _proxyClient = proxyClient;
        }

        /// <summary>
        /// Sends the machine identifier as the device id, alongside the national code and region.
        /// On success the proxy's login response is returned unchanged.
        /// </summary>
        public SystemProviderResult<VisionLoginResponse> Login(string nationalCode, string visionRegion)
        {
            Log.Information("Running login on VisionPartnerApiWrapper");
            
            var response = _proxyClient.Login(
                new VisionLoginRequest
                {
                    DeviceId = _systemCalls.GetMachineIdentifierSafe(),
                    NationalCode = nationalCode,
                    VisionRegion = visionRegion
                }).GetAwaiterResult();

            // A failure keeps the proxy's error text and tags it as a partner API error; every
            // failure in this class uses the Error state.
            if (!response.Success)
            {
                return SystemProviderResult.Fail<VisionLoginResponse>(
                    SystemProviderStateType.Error,
                    response.Error,
                    MessageType.VisionPartnerApiError);
            }

            return SystemProviderResult.Create(response.Result);
        }

        /// <summary>
        /// The result of LogOut is not inspected, so this always reports success.
        /// </summary>
        public SystemProviderResult<Unit> Logout()
        {
            _proxyClient.LogOut();
            return SystemProviderResult.Unit;
        }

        /// <summary>
        /// Reuses the same demographics lookup and pairs it with a registration built from the
        /// IsRegistered flag. The registration's second argument is always null here.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(PatientIdentity identifier)
        {
            return _GetPatientDemographics(identifier)
                .MapProvider<IPatientDemographicsWithRegistration>(x => new PatientDemographicsWithRegistration(x,
                    new PatientRegistration(x.IsRegistered, null)));
        }

        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity identifier)
        {
            return _GetPatientDemographics(identifier).MapProvider<IPatientDemographics>(x => x);
        }

        /// <summary>
        /// Shared lookup behind both public demographics methods. The external identity DTO is
        /// converted back to a patient id, and contacts and address are flattened into
        /// ContactDetails.
        /// </summary>
        private SystemProviderResult<PatientDemographics> _GetPatientDemographics(PatientIdentity identifier)
        {
            var wrappedResult =
                _proxyClient.GetPatientDemographics(identifier.ToPatientExternalIdentityDto()).GetAwaiterResult();

            if (!wrappedResult.Success)
            {
                return SystemProviderResult.Fail<PatientDemographics>(
                    SystemProviderStateType.Error,
                    wrappedResult.Error,
                    MessageType.VisionPartnerApiError);
            }

            var demographics = wrappedResult.Result;
            
            return SystemProviderResult.Create(new PatientDemographics(
                PatientIdentityMapper.MapToPatientId(demographics.ExternalIdentity),
                demographics.Name,
                demographics.DateOfBirth,
                demographics.Gender,
                _MapContactDetails(demographics),
                demographics.IsRegistered
            ));
        }

        /// <summary>
        /// Each contact slot takes the first contact of that type. A missing type yields null, and
        /// extra contacts of the same type are ignored.
        /// </summary>
        private static ContactDetails _MapContactDetails(PatientDemographicsDto demographics)
        {
            return new ContactDetails(
                _GetContact(demographics, ContactTypeDto.Email),
                _GetContact(demographics, ContactTypeDto.MobileTelephone),
                _GetContact(demographics, ContactTypeDto.HomeTelephone),
                _GetContact(demographics, ContactTypeDto.WorkTelephone),
                _MapAddress(demographics.Address)
            );
        }

        /// <summary>
        /// Address parts are joined with a comma and space after dropping nulls, trimming, removing
        /// empty parts and collapsing parts that differ only in case. House number and road share
        /// one part. When both are null that part is a single space, which trims to empty and is
        /// dropped. Example: HouseName null, HouseNumber "1", Road "A", Town "B", Locality "B",
        /// County null, PostCode " C " gives "1 A, B, C". A null address gives an empty string.
        /// </summary>
        private static string _MapAddress(AddressDto address)
        {
            if (address == null) return string.Empty;
            
            return new[]
                {
                    address.HouseName, 
                    $"{address.HouseNumber} {address.Road}",
                    address.Town,
                    address.Locality,
                    address.County,
                    address.PostCode
                }
                .WhereNotNull()
                .Select(x => x.Trim())
                .WhereNot(string.IsNullOrEmpty)
                // Sometimes the API response includes the same data repeated in different cases
                .DistinctByField(x => x.ToLower())
                .ToSeperatedString(", ");
        }

        private static string? _GetContact(PatientDemographicsDto demographics, ContactTypeDto contactTypeDto)
        {
            return demographics.Contacts.FirstOrDefault(c => c.Type == contactTypeDto)?.Value;
        }

        public SystemProviderResult<ImmutableList<MatchedPatientDemographics>> PatientSearch(SearchParamsStructured searchParamsStructured)
        {
            var wrappedResult = _proxyClient.SearchPatients(new StructuredPatientSearchRequest
            {
                FirstName = searchParamsStructured.FirstName,
                LastName = searchParamsStructured.LastName,
                NhsNumber = searchParamsStructured.NHSNumber
            }).GetAwaiterResult();

            if (!wrappedResult.Success)
            {
                return SystemProviderResult.Fail<ImmutableList<MatchedPatientDemographics>>(
                    SystemProviderStateType.Error,
                    wrappedResult.Error,
                    MessageType.VisionPartnerApiError);
            }

            // Each returned patient is reduced to basic demographics. The postcode comes from the
            // patient's address and is null when the patient has no address.
            return SystemProviderResult.Create(
                wrappedResult.Result.Patients.ToImmutableList(p =>
                {
                    return MatchedPatientDemographics.FromPatientDemographics(
                        new PatientDemographicsBasic(
                            PatientIdentityMapper.MapToPatientId(p.ExternalIdentity),
                            p.Name,
                            p.DateOfBirth,
                            p.Gender,
                            p.Address?.PostCode)
                    );
                })
            );
        }

        /// <summary>
        /// Consultation items are mapped first. The request carries the consultation date and the
        /// patient's external identity, and success returns Unit with no payload from the response.
        /// </summary>
        public SystemProviderResult<Unit> WriteToRecord(PatientIdentity identifier, CreateConsultation consultation)
        {
            Log.Verbose($"{nameof(VisionPartnerApiWrapper)}: Sending write to record request.");
            var consultationRequest = _CreateRequest(consultation);
            var response = _proxyClient.WriteToRecord(
                new CreateConsultationRequest()
                {
                    Consultation = consultationRequest,
                    Date = consultation.Date,
                    ExternalIdentity = identifier.ToPatientExternalIdentityDto()
                }).GetAwaiterResult();

            if (!response.Success)
            {
                return SystemProviderResult.Fail<Unit>(
                    SystemProviderStateType.Error,
                    response.Error,
                    MessageType.VisionPartnerApiError);
            }

            return SystemProviderResult.Unit;
        }

        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier)
        {
            var wrappedResult = _proxyClient.GetRecordDocuments(
                patientIdentifier.ToPatientExternalIdentityDto()).GetAwaiterResult();

            if (!wrappedResult.Success)
            {
                return SystemProviderResult.Fail<ImmutableArray<ProviderAttachmentMetadata>>(
                    SystemProviderStateType.Error,
                    wrappedResult.Error,
                    MessageType.VisionPartnerApiError);
            }

            // Each metadata item receives the document id, the file name twice, and CreatedAt.
            return SystemProviderResult.Create(
                wrappedResult.Result.Items.ToImmutableArray(x => new ProviderAttachmentMetadata(x.DocumentId,
                    x.FileName, x.FileName, x.CreatedAt)));
        }

        public SystemProviderResult<VisionPartnerApiAttachment> GetAttachment(PatientIdentity patientIdentifier,
            string documentId)
        {
            // Fetches one document by id for the patient. The returned attachment keeps the
            // requested id, not one read from the response.
            var wrappedResult = _proxyClient
                .GetRecordDocument(patientIdentifier.ToPatientExternalIdentityDto(), documentId).GetAwaiterResult();

            if (!wrappedResult.Success)
            {
                return SystemProviderResult.Fail<VisionPartnerApiAttachment>(
                    SystemProviderStateType.Error,
                    wrappedResult.Error,
                    MessageType.VisionPartnerApiError);
            }

            // Convert.FromBase64String throws on null or malformed content rather than returning a
            // failed result. Only a successful proxy response with valid Base64 reaches the
            // attachment.
            var bytes = Convert.FromBase64String(wrappedResult.Result.ContentBase64);
            return SystemProviderResult.Create(new VisionPartnerApiAttachment(documentId, bytes));
        }

        /// <summary>
        /// Every consultation item maps to one request item. Only AttachmentItem instances get an
        /// Attachment block; its content is Base64 encoded, and null content stays null.
        /// </summary>
        private static ImmutableArray<ConsultationItemRequest> _CreateRequest(CreateConsultation consultation)
        {
            return consultation.Items.ToImmutableArray(x =>
                new ConsultationItemRequest
                {
                    CodedTerm = x.CodedTerm,
                    FreeText = x.FreeText,
                    NumericItem = x.NumericItem,
                    Date = x.Date,
                    Attachment = x is AttachmentItem attachmentItem 
                        ? new ConsultationAttachmentRequest 
                        {
                            ValvirelId = attachmentItem.ValvirelId,
                            Title = attachmentItem.Title, 
                            Url = attachmentItem.Url, 
                            FileName = attachmentItem.FileName, 
                            ContentBase64 = attachmentItem.Content != null ? Convert.ToBase64String(attachmentItem.Content) : null
                        }
                        : null
                });
        }

        /// <summary>
        /// Private pairing of demographics and registration, returned through the
        /// IPatientDemographicsWithRegistration interface.
        /// </summary>
        private class PatientDemographicsWithRegistration : IPatientDemographicsWithRegistration
        {
            public PatientDemographicsWithRegistration(IPatientDemographics patientDemographics,
                PatientRegistration patientRegistration)
            {
                PatientDemographics = patientDemographics;
                PatientRegistration = patientRegistration;
            }

            public IPatientDemographics PatientDemographics { get; }
            public PatientRegistration PatientRegistration { get; }
        }
    }
}
