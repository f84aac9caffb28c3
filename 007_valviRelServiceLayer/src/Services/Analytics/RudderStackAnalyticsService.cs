/*
 * Binds the shared analytics pipeline to RudderStack by passing its dependencies to
 * AnalyticsService and creating clients through IRudderStackLibraryWrapper. Each state the base
 * builds, including the one after a Reset, gets a new RudderStackClientWrapper from that wrapper.
 */
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Logging;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions;
using valviRel.Shared.DTO;
using RudderStack;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services.Analytics;

/// <inheritdoc cref="ITelemetryClientWrapper" /> to rudderstack
public class RudderStackAnalyticsService : AnalyticsService, IRudderStackAnalyticsService
{
    private readonly IRudderStackLibraryWrapper _rudderStackLibraryWrapper;

    public RudderStackAnalyticsService(
        ISystemCalls systemCalls,
        ISchedulerProvider schedulerProvider,
        IIdentityProvider identityProvider,
        IRudderStackLibraryWrapper rudderStackLibraryWrapper,
        IApplicationContextProvider applicationContextProvider,
        IClinicalSystemProvider clinicalSystemProvider
    )
        : base(systemCalls, schedulerProvider, identityProvider, applicationContextProvider, clinicalSystemProvider) =>
        _rudderStackLibraryWrapper = rudderStackLibraryWrapper;

    /// <summary>
    /// Called from the base's lazy state factory, after this constructor has assigned the wrapper.
    /// </summary>
    protected override ITelemetryClientWrapper CreateClient() => _rudderStackLibraryWrapper.Create();
}
