/*
 * Read-only view of a workspace within an invite, naming it and its organisation node, with all
 * values set once by the constructor.
 */
namespace Valvirel.Account.PublicDto
{
    public class WorkspaceInviteWorkspace
    {
        public WorkspaceInviteWorkspace(int id, string name, string organisationNodeName)
        {
            Id = id;
            Name = name;
            OrganisationNodeName = organisationNodeName;
        }

        public int Id { get; }
        public string Name { get; }
        public string OrganisationNodeName { get; }
    }
}
