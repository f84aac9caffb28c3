/*
 * Returns the consent, the FHIR-endpoint delivery flag and an optional delivery choice that a send
 * needs.
 */
using valviRel.ServiceLayer.Entities;
namespace valviRel.UI.MessagePatient
{
    public delegate (CommunicationConsent patientConsent, bool deliverMessageViaFhirEndpoint, PatientAdviceMessageDelivery? messageDelivery) GetPreSendParams();
}
