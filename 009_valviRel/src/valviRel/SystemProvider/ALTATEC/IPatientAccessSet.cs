/*
 * Lists patient access methods as separate results, so one failed entry does not hide the others.
 */
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IPatientAccessSet
    {
        ImmutableList<SystemProviderResult<PatientAccessData>> GetPatientAccessMethods();
    }
}
