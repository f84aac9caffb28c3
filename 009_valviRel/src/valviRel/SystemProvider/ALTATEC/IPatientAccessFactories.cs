namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>Patient access through the ALTATEC COM library.</summary>
    public interface IPatientAccessCOMFactory : IPatientAccessFactory
    {
    }

    /// <summary>Patient access through the decompiled ALTATEC client.</summary>
    public interface IPatientAccessDecompileFactory : IPatientAccessFactory
    {
    }

    /// <summary>Patient access through the mock principal system.</summary>
    public interface IPatientAccessMockFactory : IPatientAccessFactory
    {
    }
}

// The namespace of the patient access implementations; the factories above stand in the
// SystemProvider namespace that the composition root reads.
namespace valviRel.PatientAccess
{
}
