/*
 * Sends diagnostic data for the updater. It builds the shared diagnostic payload and overwrites
 * three fields with updater values. It then posts the payload through the API client and turns a
 * failure into a status-code error.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services;

public class UpdaterDiagnosticService : IDiagnosticService
{
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IApiClientShared _apiClient;
    private readonly IIdentityProvider _identityProvider;
    private readonly ISystemCalls _systemCalls;
    private readonly IDefaultBrowserHelper _defaultBrowserHelper;

    public UpdaterDiagnosticService(IApplicationContextProvider applicationContextProvider, IApiClientShared apiClient, IIdentityProvider identityProvider, ISystemCalls systemCalls, IDefaultBrowserHelper defaultBrowserHelper)
    {
        _applicationContextProvider = applicationContextProvider;
        _apiClient = apiClient;
        _identityProvider = identityProvider;
        _systemCalls = systemCalls;
        _defaultBrowserHelper = defaultBrowserHelper;
    }

    public async Task<Result> SendDiagnosticData()
    {
        var data = DiagnosticsDataHelper.CreateDiagnosticData(_applicationContextProvider, _systemCalls, _identityProvider, _defaultBrowserHelper);
        // Empty desktop feature names, a fixed updater marker for the status history and a null
        // CDB value replace whatever the shared helper filled in.
        data.DesktopEnabledFeatureNames = ImmutableArray<string>.Empty;
        data.AltatecStatusHistory = "<updater>";
        data.AltatecCDB = null;

        var result = await _apiClient.SendDiagnosticData(data);

        // A successful result is returned as is; a failed one is rebuilt from ToStatusCodeError,
        // with "Server Unavailable" as its text.
        return result.Success
            ? result
            : Result.Fail(result.ToStatusCodeError("Server Unavailable"));
    }
}
