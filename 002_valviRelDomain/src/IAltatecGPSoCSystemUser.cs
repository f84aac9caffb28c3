/*
 * A principal-system user with logon and display names and a flag for a local pipe connection.
 */
namespace valviRel.Domain
{
    public interface IAltatecGPSoCSystemUser : IPrincipalSystemUser
    {
        string AltatecLogonName { get; }

        string AltatecDisplayName { get; }

        bool HasLocalPipeConnection { get; }
    }
}
