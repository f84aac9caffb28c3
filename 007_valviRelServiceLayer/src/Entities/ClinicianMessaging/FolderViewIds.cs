/*
 * Fixed display labels for the assigned, unassigned and all folder views.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public static class FolderViewIds
    {
        public const string AssignedToYou = "Assigned to you";
        public const string Unassigned = "Unassigned";
        public const string All = "All";
    }
}
