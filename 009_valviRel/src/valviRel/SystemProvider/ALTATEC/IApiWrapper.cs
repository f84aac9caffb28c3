namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// One connection to ALTATEC, with all its calls. Single-threaded: share it through
    /// ApiWrapperSafe.
    /// </summary>
    public interface IApiWrapper : IApiWrapperSystem, IApiWrapperUser, IApiWrapperPatient, IApiWrapperAppointments, IApiWrapperBookedStatus
    {
    }
}
