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
