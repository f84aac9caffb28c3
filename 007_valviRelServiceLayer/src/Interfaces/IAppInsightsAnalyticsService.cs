namespace valviRel.ServiceLayer.Interfaces
{
    public interface IAppInsightsAnalyticsService : IAnalyticsService
    {
    }
}
