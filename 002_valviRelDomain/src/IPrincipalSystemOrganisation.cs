/*
 * Read-only view of an organisation in the principal system: its connection type, name, national
 * code, contact details, its users, and whether a local system connection exists.
 */
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public interface IPrincipalSystemOrganisation
    {
        PrincipalSystemConnectionType ConnectionType { get; }

        string Name { get; }
        
        string NationalCode { get; }
        
        string PhoneNumber { get; }
        
        Address Address { get; }

        ImmutableArray<IPrincipalSystemUser> Users { get; }

        bool HasLocalSystemConnection { get; }
    }
}
