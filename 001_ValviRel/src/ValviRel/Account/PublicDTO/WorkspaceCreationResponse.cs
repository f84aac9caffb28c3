/*
 * Returns the created workspace as an Organisation under the Workspace property.
 */
namespace Valvirel.Account.PublicDto
{
    public class WorkspaceCreationResponse
    {
        public Organisation Workspace { get; set; }
    }
}
