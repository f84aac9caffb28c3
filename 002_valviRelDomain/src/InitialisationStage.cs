/*
 * Stages reported during principal-system initialisation, including Failed and CompletedSuccess.
 */
namespace valviRel.Domain
{
    public enum InitialisationStage
    {
        Failed, Registering, GettingPatient, BeginPatientPoll, GettingUser, GettingOrganisation, CompletedSuccess
    }
}
