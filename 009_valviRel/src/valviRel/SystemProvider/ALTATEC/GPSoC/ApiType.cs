namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    /// <summary>
    /// The GPSoC calls; sent to the server's proxy by name (AltatecGPSoCProxyRequest.ApiType).
    /// </summary>
    public enum ApiType
    {
        None,
        GetCurrentPatientId,
        GetPatientDemographics,
        GetMedicalRecord,
        WriteToRecord,
        SearchPatients,
        ValidateServerPermissions,
        GetAttachments,
        GetAttachmentData,
        MaintainPatientRegistration
    }
}
