/*
 * Holds immutable organisation details: an internal id, a national code, an optional AltatecCdb
 * and an optional user approval status.
 */
using valviRel.Shared.DTO;

namespace valviRel.Domain
{
    /// <summary>
    /// Organisation details; AltatecCdb and Status may be null when unknown.
    /// </summary>
    public class OrganisationData
    {
        /// <summary>
        /// Create is the only way to build one, because the constructor is private. It passes every
        /// value through unchecked.
        /// </summary>
        public static OrganisationData Create(int orgId, string nationalCode, int? altatecCdb, OrganisationUserApprovalStatus? status) => 
            new OrganisationData(orgId, nationalCode, altatecCdb, status);
        
        private OrganisationData(int orgId, string nationalCode, int? altatecCdb, OrganisationUserApprovalStatus? status)
        {
            OrgId = orgId;
            NationalCode = nationalCode;
            AltatecCdb = altatecCdb;
            Status = status;
        }

        public int OrgId { get; }
        public string NationalCode { get; }
        public int? AltatecCdb { get; }
        public OrganisationUserApprovalStatus? Status { get; }
    }
}
