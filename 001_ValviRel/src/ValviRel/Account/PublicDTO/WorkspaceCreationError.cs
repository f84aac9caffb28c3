/*
 * Wraps a FailedWorkspaceCreation value under an Error property named by serializer defaults.
 */
namespace Valvirel.Account.PublicDto
{
    public class WorkspaceCreationError
    {
        public FailedWorkspaceCreation Error { get; set; }
    }
}
