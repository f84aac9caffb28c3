namespace valviRel.ServiceLayer.Services
{
    public interface IPatientRecordViewService : ISyncServiceBase
    {
    }
}
