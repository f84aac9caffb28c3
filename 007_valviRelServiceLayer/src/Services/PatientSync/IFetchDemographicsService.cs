namespace valviRel.ServiceLayer.Services.PatientSync
{
    public interface IFetchDemographicsService : ISyncServiceBase
    {
    }
}
