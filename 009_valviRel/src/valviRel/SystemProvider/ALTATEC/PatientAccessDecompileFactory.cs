/*
 * Always returns success, with a new AlnoLor.PatientAccessALTATECWeb and a kill action that does
 * nothing.
 */
namespace valviRel.SystemProvider.ALTATEC
{
    public class PatientAccessDecompileFactory : IPatientAccessDecompileFactory, IPatientAccessFactory
    {
        public SystemProviderResult<PatientAccessData> CreateAccessData() =>
            SystemProviderResult.Create(new PatientAccessData("Decompiled Wrapper", new AlnoLor.PatientAccessALTATECWeb(), () => { }));
    }
}
