/*
 * Describes a user's organisation memberships. Each membership pairs an organisation with the
 * user's approval status, role and practice group links by id. Practice groups are listed
 * separately with their id and name.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;
using static Valvirel.Desktop.PublicDto.UserOrganisationMembership;

namespace Valvirel.Desktop.PublicDto
{
    public class UserOrganisationMembership
    {
        /// <summary>
        /// Organisations is nullable but PracticeGroups is not, so an unset PracticeGroups is a
        /// default array, not null.
        /// </summary>
        public ImmutableArray<MemberOrganisation>? Organisations { get; set; }
        public ImmutableArray<PracticeGroup> PracticeGroups { get; set; }

		public class MemberOrganisation
		{
			public ValviRelOrganisation Organisation { get; set; }
            public OrganisationUserApprovalStatus Status { get; set; }
            public OrganisationUserRole Role { get; set; }
            public ImmutableArray<ValvirelPracticeGroupLink> PracticeGroupLinks { get; set; }
        }

		public class PracticeGroup
		{
            public int Id { get; set; }
            public string Name { get; set; }
		}
    }

    public class ValvirelPracticeGroupLink
    {
        public int PracticeGroupId { get; set; }
    }
}
