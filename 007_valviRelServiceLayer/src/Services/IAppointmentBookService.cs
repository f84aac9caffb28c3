namespace valviRel.ServiceLayer.Services
{
    public interface IAppointmentBookService : ISyncServiceBase
    {
    }
}
