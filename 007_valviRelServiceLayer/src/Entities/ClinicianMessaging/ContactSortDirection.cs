/*
 * Sort orders for a contact list: frequency, distance, recency or name.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public enum ContactSortDirection
    {
        MessageFrequency,
        Distance,
        RecentlyContacted,
        Alphabetical
    }
}
