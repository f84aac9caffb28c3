/*
 * Builds a Serilog logger together with a level switch for toggling verbose logging.
 */
using Serilog;
using Serilog.Core;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ILoggingProvider
    {
        (ILogger logger, LoggingLevelSwitch verboseLogLevelSwitch) CreateLogger(bool initialLogVerbose);
    }
}
