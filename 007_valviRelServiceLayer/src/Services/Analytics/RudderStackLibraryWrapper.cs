/*
 * Creates a new RudderStackClientWrapper on every Create call, around a RudderClient configured
 * with the write key and data-plane URL from IApiConstants.
 */
using valviRel.ServiceLayer.Logging;
using RudderStack;

namespace valviRel.ServiceLayer.Services.Analytics;

public class RudderStackLibraryWrapper : IRudderStackLibraryWrapper
{
    private readonly IApiConstants _apiConstants;

    public RudderStackLibraryWrapper(IApiConstants apiConstants) => _apiConstants = apiConstants;

    public ITelemetryClientWrapper Create() =>
        new RudderStackClientWrapper(new RudderClient(
                _apiConstants.RudderStackWriteKey, 
                new RudderConfig(
                    dataPlaneUrl: _apiConstants.RudderStackDataPlaneUrl
                )
            )
        );
}
