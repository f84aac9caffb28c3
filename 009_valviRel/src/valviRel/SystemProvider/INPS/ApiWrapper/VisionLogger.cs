/*
 * Sets up the shared single-raise logger base for Vision calls, with the label "Vision Call V2" at
 * Information level. The instance count the base asks for comes from a Vision detection helper.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionLogger : PrincipalSystemSingleRaiseLogger, IVisionLogger
    {
        private readonly VisionDetectionHelper _helper;

        public VisionLogger(ISystemCalls systemCalls, IReadAppSettings appSettings) : base(appSettings, "Vision Call V2", LogEventLevel.Information)
        {
            _helper = new VisionDetectionHelper(systemCalls);
        }

        protected override int _GetPrincipalSystemInstanceCount()
        {
            return _helper.GetVisionInstanceCount();
        }
    }
}
