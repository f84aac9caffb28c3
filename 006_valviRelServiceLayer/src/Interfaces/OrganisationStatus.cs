/*
 * Two read-only holders for organisation data, filled once through their constructors and never
 * changed afterwards. OrganisationStatus carries an organisation's ids together with a user
 * approval status, while RegistryOrganisationDetails carries the same ids without a status. Every
 * id and the status may be null.
 */
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Interfaces
{
    public class OrganisationStatus
    {
        public OrganisationStatus(int? orgId, string nationalCode, int? altatecCdb,
            OrganisationUserApprovalStatus? status)
        {
            OrgId = orgId;
            Status = status;
            NationalCode = nationalCode;
            AltatecCdb = altatecCdb;
        }

        public int? OrgId { get; }
        public string NationalCode { get; }
        public OrganisationUserApprovalStatus? Status { get; }
        public int? AltatecCdb { get; }
    }

    public class RegistryOrganisationDetails
    {
        public RegistryOrganisationDetails(int? organisationId, string nationalCode, int? altatecCdb)
        {
            OrganisationId = organisationId;
            NationalCode = nationalCode;
            AltatecCdb = altatecCdb;
        }

        public int? OrganisationId { get; }
        public string NationalCode { get; }
        public int? AltatecCdb { get; }
    }
}
