/*
 * Supplies the list of ways to reach ALTATEC patient access, built from the mock factory or from
 * the AlnoLor-based and COM factories.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Domain;

namespace valviRel.SystemProvider.ALTATEC
{
    public class PatientAccessSet : IPatientAccessSet
    {
        /// <summary>
        /// Settings are read on every call, not at construction. With the Altatec mock active, only
        /// the mock entry is returned. Otherwise the AlnoLor-based entry comes before the COM
        /// entry, and both factories run, so each call starts a new COM thread.
        /// </summary>
        private readonly Func<ImmutableList<SystemProviderResult<PatientAccessData>>> _fnGetMethods;

        public PatientAccessSet(
            IPatientAccessCOMFactory comFactory,
            IPatientAccessDecompileFactory decompileFactory,
            IPatientAccessMockFactory mockFactory,
            IReadAppSettings readAppSettings

        ) =>
            _fnGetMethods =
            () => readAppSettings.UseMockPrincipalSystem && readAppSettings.MockPrincipalSystem == PrincipalSystemType.Altatec
                ? ImmutableList.Create(mockFactory.CreateAccessData())
                : ImmutableList.Create(decompileFactory.CreateAccessData(), comFactory.CreateAccessData());

        public ImmutableList<SystemProviderResult<PatientAccessData>> GetPatientAccessMethods() =>
            _fnGetMethods();
    }
}
