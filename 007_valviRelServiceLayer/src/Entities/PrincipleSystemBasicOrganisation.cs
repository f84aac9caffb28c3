/*
 * Basic organisation details from the principal system: its name, a national code and whether it
 * has a local system connection. All three are set once in the constructor.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class PrincipleSystemBasicOrganisation
    {
        public PrincipleSystemBasicOrganisation(string organisationName, string nationalCode, bool hasLocalSystemConnection)
        {
            this.OrganisationName = organisationName;
            this.NationalCode = nationalCode;
            this.HasLocalSystemConnection = hasLocalSystemConnection;
        }

        public string OrganisationName { get; }
        public string NationalCode { get; }
        public bool HasLocalSystemConnection { get; }
    }
}
