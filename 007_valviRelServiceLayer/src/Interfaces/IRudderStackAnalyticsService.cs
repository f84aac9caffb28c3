namespace valviRel.ServiceLayer.Interfaces
{
    public interface IRudderStackAnalyticsService : IAnalyticsService
    {
    }
}
