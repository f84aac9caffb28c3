using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The signed-in user's accepted or approved organisation memberships, with the practice
    /// groups they belong to.
    /// </summary>
    public class UserOrganisationMembership
    {
        public UserOrganisationMembership(ImmutableArray<MemberOrganisation> organisations, ImmutableArray<PracticeGroup> practiceGroups)
        {
            Organisations = organisations;
            PracticeGroups = practiceGroups;
        }

        public ImmutableArray<MemberOrganisation> Organisations { get; }
        public ImmutableArray<PracticeGroup> PracticeGroups { get; }

        public class MemberOrganisation
        {
            public MemberOrganisation(ValviRelOrganisation organisation, OrganisationUserApprovalStatus status, OrganisationUserRole role, bool isCurrentSelected, ImmutableArray<ValvirelPracticeGroupLink> practiceGroupLinks)
            {
                Organisation = organisation;
                Status = status;
                Role = role;
                IsCurrentSelected = isCurrentSelected;
                PracticeGroupLinks = practiceGroupLinks.IsDefault ? ImmutableArray<ValvirelPracticeGroupLink>.Empty : practiceGroupLinks;
            }

            public ValviRelOrganisation Organisation { get; }
            public OrganisationUserApprovalStatus Status { get; }
            public OrganisationUserRole Role { get; }
            public bool IsCurrentSelected { get; }
            public ImmutableArray<ValvirelPracticeGroupLink> PracticeGroupLinks { get; }
        }

        public class PracticeGroup
        {
            public PracticeGroup(int id, string name)
            {
                Id = id;
                Name = name;
            }

            public int Id { get; }
            public string Name { get; }
        }
    }
}
