namespace valviRel.ServiceLayer.Services
{
    public interface IBookableAppointmentBookSyncService : ISyncServiceBase
    {
    }
}
