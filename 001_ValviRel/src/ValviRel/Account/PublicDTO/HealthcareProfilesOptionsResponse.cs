/*
 * Read-only pair of string lists, one of healthcare roles and one of specialist areas. Both lists
 * are fixed by the constructor and have no setters.
 */
using System.Collections.Immutable;

namespace Valvirel.Account.PublicDto
{
    public class HealthcareProfilesOptionsResponse
    {
        public HealthcareProfilesOptionsResponse(ImmutableArray<string> healthcareRoles, ImmutableArray<string> specialistAreas)
        {
            HealthcareRoles = healthcareRoles;
            SpecialistAreas = specialistAreas;
        }
        public ImmutableArray<string> HealthcareRoles { get; }
        public ImmutableArray<string> SpecialistAreas { get; }
    }
}
