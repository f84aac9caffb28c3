/*
 * Send time choice: now, next working morning or custom.
 */
namespace valviRel.ServiceLayer.Entities
{
    public enum SelectedSchedule
    {
        Now,
        NextWorkingMorning,
        Custom
    }
}
