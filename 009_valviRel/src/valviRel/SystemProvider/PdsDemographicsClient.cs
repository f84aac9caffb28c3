using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Searches the national demographics service (PDS) through the server for the current
    /// organisation, and keeps each matched patient by NHS number so a later demographics lookup
    /// for that patient is answered without searching again.
    /// </summary>
    public class PdsDemographicsClient : IPdsDemographicsClient
    {
        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly ConcurrentDictionary<string, IPatientDemographics> _searched = new ConcurrentDictionary<string, IPatientDemographics>();

        public PdsDemographicsClient(IApiClient apiClient, IIdentityProvider identityProvider)
        {
            _apiClient = apiClient;
            _identityProvider = identityProvider;
        }

        public async Task<WrappedResult<IPatientDemographics>> SearchForDemographics(string nhsNumber, DateTime dateOfBirth)
        {
            var request = new PdsSearchRequest
            {
                OrganisationId = _identityProvider.GetOrganisation()?.ValviRelId,
                NhsNumber = nhsNumber,
                DateOfBirth = new DateTimeOffset(dateOfBirth.Date, TimeSpan.Zero)
            };

            var response = await _apiClient.SearchForPatientDemographicsWithResponse(request);
            if (!response.Success)
                return WrappedResult.Fail<IPatientDemographics>(response.Error);

            var found = response.Result;
            if (found == null || !found.DidMatchPatient)
                return WrappedResult.Fail<IPatientDemographics>("No patient matched the NHS number and date of birth");

            var demographics = new PatientDemographics(
                new PatientIdentity(new NhsNumber(found.NhsNumber ?? nhsNumber)),
                NameData.CreateFromServer(found.Names),
                found.DateOfBirth?.Date ?? dateOfBirth.Date,
                Enum.TryParse<Gender>(found.Gender, true, out var gender) ? gender : Gender.Unknown,
                new ContactDetails(string.Empty, found.MobileNumber ?? string.Empty, string.Empty, string.Empty, string.Empty),
                null);

            _searched[demographics.PatientIdentity.GetNhsNumber()] = demographics;
            return WrappedResult.Create<IPatientDemographics>(demographics);
        }

        public WrappedResult<IPatientDemographics> GetPreviouslySearchedDemographics(PatientIdentity patientIdentifier)
        {
            var nhsNumber = patientIdentifier?.GetNhsNumber();
            return nhsNumber != null && _searched.TryGetValue(nhsNumber, out var demographics)
                ? WrappedResult.Create(demographics)
                : WrappedResult.Fail<IPatientDemographics>("Patient has not been searched for");
        }
    }
}
