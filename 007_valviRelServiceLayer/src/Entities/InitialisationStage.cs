/*
 * Startup stages, from registering through patient, user and organisation loading.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum InitialisationStage
    {
        /// <summary>
        /// Failed is value 0, so a default-initialised stage reads as Failed.
        /// </summary>
        Failed,
        Registering,
        GettingPatient,
        BeginPatientPoll,
        GettingUser,
        GettingOrganisation,
        CompletedSuccess
    }
}
