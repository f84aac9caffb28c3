/*
 * Data for team membership. TeamsData pairs teams with practice users, and each Team lists
 * TeamUser entries with a membership flag. UpdateOrganisationTeamMembership asks for one user's
 * membership of one team to change.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    public class TeamsData
    {
        public ImmutableArray<Team> Teams { get; set; }
        public ImmutableArray<PracticeUser> PracticeUsers { get; set; }
        public bool IsEditable { get; set; }
    }

    public class Team
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public ImmutableArray<TeamUser> Users { get; set; }
    }

    public class TeamUser
    {
        public int? Id { get; set; }
        public bool IsMember { get; set; }
    }

    public class PracticeUser
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class UpdateOrganisationTeamMembership
    {
        /// <summary>
        /// On a nullable int, Required rejects a missing or null value, which a plain int would
        /// hide as 0.
        /// </summary>
        [Required]
        public int? UserId { get; set; }
        [Required]
        public int? TeamId { get; set; }
        public bool? IsMember { get; set; }
    }
}
