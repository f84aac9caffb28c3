/*
 * Enumerates three workspace states with explicit values, with Active as zero.
 */
namespace Valvirel.Account.PublicDto
{
    public enum WorkspaceStatus
    {
        Active = 0,
        Archived = 1,
        Deprecated = 2
    }
}
