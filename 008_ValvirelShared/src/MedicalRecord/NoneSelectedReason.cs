/*
 * Reasons no patient is selected, such as several ALTATEC windows, downtime or data not cached;
 * None is zero.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum NoneSelectedReason
    {
        None,
        NoPatientSelected,
        MultipleALTATECWindows,
        AltatecNotRunning,
        AltatecNotResponding,
        DowntimePeriod,
        NotCached
    }
}
