/*
 * Context a consultation runs in: the current user and organisation, principal-system instances,
 * patient demographics and consent, signature and clinician preferences. Demographics and consent
 * are updated together through UpdateFromDemographicsAndMessagingConsent, so both are supplied in
 * one call.
 */
using Valvirel.Library.Extensions;

using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface ISystemContext
    {
        UserIdentity User { get; }

        OrganisationIdentity Organisation { get; }

        IPrincipalSystemInstances PrincipalSystemInstances { get; }

        bool ClinicalSystemCanSaveToRecord { get; }

        IPatientDemographics Demographics { get; }

        IConsentRecord GetConsentPair();

        string PatientAdviceSignature { get; }

        ClinicianPreferences ClinicianPreferences { get; }

        void UpdateFromDemographicsAndMessagingConsent(IPatientDemographics demographics, IConsentRecord consentRecord);
    }
}
