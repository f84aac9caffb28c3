/*
 * Builds a feedback record from the caller's text and the current user, organisation and process,
 * and posts it through the API client. The outcome of that call is handed back to the caller as a
 * Result. Failures are logged with the feedback type and text, not thrown.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Portal.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions.Analytics;
using Serilog;
using ApplicationContext = valviRel.ServiceLayer.Entities.ApplicationContext;
using FeedbackType = valviRel.ServiceLayer.Entities.FeedbackType;
using Result = Valvirel.Library.Extensions.Result;

namespace valviRel.ServiceLayer.Services
{
	public class FeedbackService : IFeedbackService
	{
		private static readonly IAnalyticsTracker _tracker = DesktopAnalytics.Tracker;

		private readonly IApiClient _apiClient;
		private readonly ISettingsService _settingsService;
		private readonly IIdentityProvider _identityProvider;
		private readonly ILocalPersistence _localPersistence;
		private readonly Domain.IReadAppSettings _appSettings;
		private readonly ISystemCalls _systemCalls;

		public FeedbackService(
			IApiClient apiClient,
			ISettingsService settingsService,
			IIdentityProvider identityProvider,
			ILocalPersistence localPersistence,
			Domain.IReadAppSettings appSettings,
			ISystemCalls systemCalls)
		{
			_apiClient = apiClient;
			_settingsService = settingsService;
			_identityProvider = identityProvider;
			_localPersistence = localPersistence;
			_appSettings = appSettings;
			_systemCalls = systemCalls;
		}

		public async Task<Result> SendFeedback(string text, FeedbackType feedbackType)
		{
			// Empty text is refused only for feedback-window submissions; change and bug types go
			// on to be sent even with empty text.
			if (text.IsNullOrEmpty() && feedbackType == FeedbackType.FeedbackWindow)
			{
				return Result.Fail("No feedback to send");
			}

			// Types other than FeedbackWindow, Change and Bug are logged as an error here, but the
			// method continues and still sends them.
			if (!_IsValidFeedbackType(feedbackType))
			{
				Log.Error($"Obsolete feedback type: {feedbackType}");
			}

			// The feedback type is converted to the portal DTO enum by a direct cast. User is the
			// identity's preferred name, or the current Windows user name when that name is null.
			FeedbackData data = new FeedbackData
			{
				FeedbackType = feedbackType.CastEnumDirect<Portal.PublicDto.FeedbackType>(),
				ProcessKey = ApplicationContext.ProcessKey.ToString(),
				User = _identityProvider.GetUser().GetPreferredName() ?? _systemCalls.CurrentWindowsUserNameSafe(),
				Text = text,
				Time = DateTimeOffset.Now,
				OrganisationId = _identityProvider.GetOrganisation().ValviRelId
			};

			// The API result is returned whether or not it succeeded, so callers see the failure
			// themselves; logging is the only extra handling.
			WrappedResult<System.Net.Http.HttpResponseMessage> result = await _apiClient.SendFeedback(data);

			if (!result.Success)
			{
				Log.Error("Error sending feedback:\n{feedbackType}\n{text}", feedbackType, text);
			}

			return result;
		}

		private static bool _IsValidFeedbackType(FeedbackType type) => type
			is FeedbackType.FeedbackWindow
			or FeedbackType.Change
			or FeedbackType.Bug;
	}
}
