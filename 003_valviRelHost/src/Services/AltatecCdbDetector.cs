namespace valviRel.Host.Services
{
    using Valvirel.Library.Extensions;

    using valviRel.SystemProvider.ALTATEC;
    using valviRel.UI;

    /// <summary>
    /// Thin adapter that exposes the shared ALTATEC detection logic through the host's
    /// IAltatecCdbDetector interface.
    /// </summary>
    public class AltatecCdbDetector: IAltatecCdbDetector
    {
        private readonly AltatecDetectionHelper _altatecDetectionHelper;

        public AltatecCdbDetector(ISystemCalls systemCalls)
        {
            _altatecDetectionHelper = new AltatecDetectionHelper(systemCalls);
        }

        /// <summary>
        /// Returns null when no CDB can be found from the process window or the configuration.
        /// </summary>
        public int? TryDetectAltatecCdbFromProcessWindowOrConfig()
        {
            return _altatecDetectionHelper.TryDetectAltatecCdbFromProcessWindowOrConfig();
        }
    }
}
