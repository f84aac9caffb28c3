/*
 * Reasons why no patient is currently selected.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum NoneSelectedReason
    {
        None,
        NoPatientSelected,
        MultipleALTATECWindows,
        AltatecNotRunning,
        AltatecNotResponding
    }
}
