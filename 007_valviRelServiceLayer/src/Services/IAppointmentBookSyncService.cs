namespace valviRel.ServiceLayer.Services
{
    public interface IAppointmentBookSyncService : ISyncServiceBase
    {
    }
}
