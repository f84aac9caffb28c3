namespace valviRel.SystemProvider.GPSoC.Interfaces
{
    public enum ResponseType
    {
        ServerResponse,
        Exception
    }

    /// <summary>
    /// What came back from the GPSoC transaction service: its answer, or the exception raised.
    /// </summary>
    public interface IResponseInfo
    {
        ResponseType ResponseType { get; }
        string ResponseMessage { get; }
    }
}
