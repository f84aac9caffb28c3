/*
 * Reasons the current patient could not be obtained, all relating to Altatec.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum CurrentPatientFailureReason
    {
        MultipleAltatecInstances,
        AltatecNotResponding,
        AltatecNotOpen
    }
}
