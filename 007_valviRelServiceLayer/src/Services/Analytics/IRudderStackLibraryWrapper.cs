namespace valviRel.ServiceLayer.Services.Analytics
{
    public interface IRudderStackLibraryWrapper : ITelemetaryLibraryWrapper
    {
    }
}
