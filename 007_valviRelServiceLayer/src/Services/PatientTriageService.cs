/*
 * Builds a patient-details token for a reception triage page and then opens that page in a
 * browser. GetPatientDemographicsToken collects contact, identity, organisation and postcode
 * fields from the demographics and sends them through ApiClientResponseHandler with the injected
 * API client. It returns either the token or a generic failure message. OpenPatientTriage takes
 * such a token and builds a URL from the configured client base address, a workspace identifier
 * and the token string, then hands it to the URI opener. The class keeps no state of its own
 * beyond the injected services.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO.PatientTriage;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
	public class PatientTriageService : IPatientTriageService
    {
        private readonly IApiClient _apiClient;
        private readonly IApiConstants _apiConstants;
        private readonly IUriOpenerService _uriOpenerService;

        public PatientTriageService(IApiClient apiClient, IApiConstants apiConstants, IUriOpenerService uriOpenerService)
        {
            _apiConstants = apiConstants;
            _uriOpenerService = uriOpenerService;
            _apiClient = apiClient;
        }

        public async Task<WrappedResult<Valvirel.PatientMessaging.PublicDto.ReceptionTriageToken>> GetPatientDemographicsToken(OrganisationIdentity organisation, PatientIdentity patientIdentity, IPatientDemographicsBasic patientDemographics)
        {
            // Without the organisation's ValviRelId no request is sent. The caller gets "Invalid
            // workspace", and the cause appears only in the log.
            if (!organisation.ValviRelId.HasValue)
            {
                Log.Error($"Failed to retrieve Organisation Id when opening Patient Triage");
                return WrappedResult.Fail<Valvirel.PatientMessaging.PublicDto.ReceptionTriageToken>("Invalid workspace");
            }
            
            // When no demographics are supplied, a record built from the patient identity alone is
            // used. Otherwise the basic demographics are upcast to the full type, so the reads
            // below always work on a full demographics object.
            var fullDemographics = (patientDemographics == null ? PatientDemographics.FromPatientIdOnly(patientIdentity) : patientDemographics.TryUpcastToFullDemographics());
            
            string phoneNumber = fullDemographics.Contact.GetPhoneNumber();
            string emailAddress = fullDemographics.Contact.GetEmailAddress();
            string nationalCode = organisation.NationalCode;
            // The null-conditional reads mean a missing PatientIdentity sends a null NHS number
            // and a null external identity DTO rather than failing.
            string patientNhsNumber = fullDemographics.PatientIdentity?.GetNhsNumber();
            var patientExternalIdentityDto = fullDemographics.PatientIdentity?.ToPatientExternalIdentityDto();

            // A missing phone number is only logged; the token is still requested with whatever
            // value the contact returned.
            if (phoneNumber.IsNullEmptyOrWhiteSpace())
            {
                Log.Information("Opening Patient Triage without a contact number");
            }

            // Null when the address is blank or its last part does not normalise as a postcode,
            // and it is then sent as null.
            var postCode = _GetPostCodeFromAddress(fullDemographics.Address);

            // Gender is sent as its ToString text, and ValviRelId goes as the nullable value
            // already checked above. The argument order must match the TokenRequest constructor,
            // since several neighbouring parameters are plain strings.
            var resultWithToken = await ApiClientResponseHandler.GeneratePatientDetailsTokenWithResponse(_apiClient,
                                                                                                         new TokenRequest(nationalCode,
                                                                                                                          fullDemographics.PatientName.Surname,
                                                                                                                          fullDemographics.PatientName.FirstNames,
                                                                                                                          phoneNumber,
                                                                                                                          fullDemographics.DateOfBirth,
                                                                                                                          fullDemographics.Gender.ToString(),
                                                                                                                          patientNhsNumber,
                                                                                                                          organisation.ValviRelId,
                                                                                                                          postCode,
                                                                                                                          patientExternalIdentityDto,
                                                                                                                          emailAddress));

            // The API error text is logged, but the caller only receives a generic retry message.
            if (!resultWithToken.Success)
            {
                Log.Error("Failed to generate Patient Triage Patient Details token, error: " + resultWithToken.Error);
                return WrappedResult.Fail<Valvirel.PatientMessaging.PublicDto.ReceptionTriageToken>("Something went wrong, try again");
            }

            return WrappedResult.Create(resultWithToken.Result);
        }

        public Result OpenPatientTriage(OrganisationIdentity organisationIdentity, Valvirel.PatientMessaging.PublicDto.ReceptionTriageToken token)
        {
            // The token's patient-initiated workspace identifier wins, and the organisation's
            // national code is used only when that identifier is null.
            var workspaceIdentifier = token.WorkspacePatientInitiatedIdentifier ?? organisationIdentity.NationalCode;

            // With identifier ABC and token T, the result is FloreyClientUrl followed by
            // "/p/ABC?token=T".
            var url = _apiConstants.FloreyClientUrl + "/p/" + workspaceIdentifier + "?token=" + token.Token;

            // A false return from the opener becomes a failed Result with a retry message, and
            // nothing is thrown.
            if (!_uriOpenerService.Open(url))
            {
                Log.Warning("Failed to open browser for patient triage");
                return Result.Fail("Something went wrong, try again");
            }

            return Result.Succeed();
        }

        /// <summary>
        /// Takes the text after the last comma as the postcode candidate, or the whole address when
        /// there is no comma. For example, "1 High St, Town, AB1 2CD" passes " AB1 2CD", leading
        /// space included, to NormalizePostCode. Returns null for a blank address or when
        /// normalisation fails.
        /// </summary>
        private static string _GetPostCodeFromAddress(string demographicsAddress)
        {
            if (demographicsAddress.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            var endOfAddressTerminator = demographicsAddress.LastIndexOf(",", StringComparison.InvariantCultureIgnoreCase);
            
            var normalizeResult = UkPostCodeHelper.NormalizePostCode(endOfAddressTerminator != -1 ? demographicsAddress.Substring(endOfAddressTerminator + 1) : demographicsAddress);

            if (!normalizeResult.Success)
            {
                return null;
            }

            return normalizeResult.Result;
        }
    }
}
