/*
 * When to schedule: now, the next working morning, or a custom time.
 */
namespace valviRel.Domain
{
    public enum SelectedSchedule
    {
        Now, 
        NextWorkingMorning,
        Custom
    }
}
