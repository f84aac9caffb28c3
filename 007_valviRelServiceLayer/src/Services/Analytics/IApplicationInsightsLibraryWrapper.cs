namespace valviRel.ServiceLayer.Services.Analytics
{
    public interface IApplicationInsightsLibraryWrapper : ITelemetaryLibraryWrapper
    {
    }
}
