using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public partial class PatientExternalIdentity
    {
        /// <summary>
        /// Ids that cannot be read are left out (each logs a warning); no ids, or none readable,
        /// gives a failed result.
        /// </summary>
        public static WrappedResult<PatientExternalIdentity> CreateFromDto(ImmutableArray<PatientExternalIdDto>? externalIdDtos) =>
            Create((externalIdDtos ?? ImmutableArray<PatientExternalIdDto>.Empty)
                .Select(PatientExternalId.CreateFromDto)
                .Where(x => x.Success)
                .Select(x => x.Result)
                .ToImmutableArray());
    }
}
