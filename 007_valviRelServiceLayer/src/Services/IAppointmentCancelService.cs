namespace valviRel.ServiceLayer.Services
{
    public interface IAppointmentCancelService : ISyncServiceBase
    {
    }
}
