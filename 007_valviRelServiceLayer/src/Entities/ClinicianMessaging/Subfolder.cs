/*
 * Messaging subfolders: open, done and sent.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public enum Subfolder
    {
        Open,
        Done,
        Sent
    }
}
