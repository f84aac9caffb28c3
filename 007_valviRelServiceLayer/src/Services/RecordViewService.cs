/*
 * Switches on record view for the signed-in organisation through the API. On a successful HTTP
 * response it also marks the feature as enabled in local settings and sends an analytics event
 * naming the enable source, user and organisation.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Services
{
	public class RecordViewService : IRecordViewService
    {
        /// <summary>
        /// One tracker is shared by every instance, because it is created once when the class is
        /// first used.
        /// </summary>
        private static readonly AnalyticsRecordViewTracker _analytics = DesktopAnalytics.Tracker.RecordView();
        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly ISettingsService _settingsService;

        public RecordViewService(IApiClient apiClient, IIdentityProvider identityProvider, ISettingsService settingsService)
        {
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _settingsService = settingsService;
        }

        public async Task<Result> EnableRecordView(RecordViewEnableSource source)
        {
            var org = _identityProvider.GetOrganisation();
            // Stops before any API call when the organisation has no ValviRelId.
            if (!org.ValviRelId.HasValue)
            {
                return Result.Fail("No organisation id");
            }

            var result = await _apiClient.EnableRecordView(org.ValviRelId.Value);

            // There are two levels of success: result.Success means the call itself completed, and
            // IsSuccessStatusCode checks the HTTP response it carried. Only when both hold are the
            // setting and analytics updated.
            if (result.Success)
            {
                if (!result.Result.IsSuccessStatusCode)
                {
                    return Result.Fail($"Unsuccessful HTTP response code: {result.Result.StatusCode}");
                }

                _settingsService.UpdateFeatureEnabled(FeatureName.RecordViewGpOptIn, true);
                
                var user = _identityProvider.GetUser();
                _analytics.EnabledRecordView(source.ToString(), user.AnalyticsUserIdentifier, org.ValviRelId.ToString(), org.Name);
            }

            // If the call itself failed, its result is returned unchanged and no setting or
            // analytics change is made.
            return result;
        }
    }

}
