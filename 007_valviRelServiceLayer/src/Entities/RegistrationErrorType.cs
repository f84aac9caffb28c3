/*
 * Registration failures, mostly tied to a specific clinical system's state. These cover whether
 * ALTATEC, SystmOne or Vision is running, logged in, duplicated or broken. They also cover
 * SystmOne integration approval or blocking, an organisation database problem and a restart
 * request.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum RegistrationErrorType
    {
        /// <summary>
        /// None is 0 and stands for no error.
        /// </summary>
        None,
        AltatecNotRunning,
        AltatecBrokenInstance,
        AltatecMultipleInstances,
        EmasManager,
        InvalidOrganisationCdb,
        AltatecNotLoggedIn,
        SystmOneNotRunning,
        SystmOneOtherUserHasOpen,
        SystmOneNotLoggedIn,
        SystmOneApproveIntegration,
        SystmOneUnblockIntegration,
        SystmOneBrokenInstance,
        SystmOneCannotConnectToCurrentInstance,
        VisionNotRunning,
        VisionLoginError,
        RestartComputer
    }
}
