/*
 * Binds the shared analytics pipeline to Application Insights by forwarding construction
 * dependencies to AnalyticsService and supplying clients from IApplicationInsightsLibraryWrapper.
 * The wrapper field is assigned after the base constructor, which works because the base calls
 * CreateClient only when its lazy state is evaluated. IApiConstants is accepted but not stored.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Logging;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services.Analytics;

/// <inheritdoc cref="ITelemetryClientWrapper" /> to application insights
public class AppInsightsAnalyticsService : AnalyticsService, IAppInsightsAnalyticsService
{
    private readonly IApplicationInsightsLibraryWrapper _applicationInsightsLibraryWrapper;

    public AppInsightsAnalyticsService(
        ISystemCalls systemCalls,
        ISchedulerProvider schedulerProvider,
        IIdentityProvider identityProvider,
        IApplicationInsightsLibraryWrapper applicationInsightsLibraryWrapper,
        IApiConstants apiConstants,
        IApplicationContextProvider applicationContextProvider,
        IClinicalSystemProvider clinicalSystemProvider
    )
        : base(systemCalls, schedulerProvider, identityProvider, applicationContextProvider, clinicalSystemProvider) =>
        _applicationInsightsLibraryWrapper = applicationInsightsLibraryWrapper;

    protected override ITelemetryClientWrapper CreateClient() => _applicationInsightsLibraryWrapper.Create();
}
