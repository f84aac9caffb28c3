/*
 * Builds one PatientAccessData, with any failure carried in the returned SystemProviderResult.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IPatientAccessFactory
    {
        SystemProviderResult<PatientAccessData> CreateAccessData();
    }
}
