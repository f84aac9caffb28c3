/*
 * Enumerates workspace creation failures with explicit values: InvalidRequest is zero and a
 * duplicate name is one.
 */
namespace Valvirel.Account.PublicDto
{
    public enum FailedWorkspaceCreation
    {
        InvalidRequest = 0,
        WorkspaceNameDuplicate = 1
    }
}
