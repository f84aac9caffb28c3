namespace valviRel.ServiceLayer.Services
{
    public interface IWriteToRecordService : ISyncServiceBase
    {
    }
}
