/*
 * Logs SystmOne calls under the "SystmOne Call V2" name at verbose level. The instance count the
 * base logger asks for is the current-user SystmOne process count from a detection helper.
 */
using valviRel.Domain;
using Serilog.Events;
using ISystem = Valvirel.Library.Extensions.ISystemCalls;

namespace valviRel.SystemProvider.SystmOne;

public class SystmOneLogger : PrincipalSystemSingleRaiseLogger, ISystmOneLogger
{
    private readonly SystmOneDetectionHelper _helper;

    public SystmOneLogger(ISystem systemCalls, IReadAppSettings appSettings)
        : base(appSettings, "SystmOne Call V2", LogEventLevel.Verbose) => _helper = new SystmOneDetectionHelper(systemCalls);

    protected override int _GetPrincipalSystemInstanceCount() => _helper.GetSystmOneInstanceCount();
}
