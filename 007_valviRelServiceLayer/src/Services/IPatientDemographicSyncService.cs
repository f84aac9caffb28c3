namespace valviRel.ServiceLayer.Services
{
    public interface IPatientDemographicSyncService : ISyncServiceBase
    {
    }
}
