/*
 * Reads self-book settings for the current organisation from the API and from app feature flags.
 * Every server call first needs the organisation's ValviRel id. When the id is missing or a call
 * fails, the methods log a warning and return an empty or zero value instead of throwing. The
 * allowed-weeks value is kept in a static cache keyed by organisation id, so it is shared by every
 * instance. Feature checks read the app settings on each call and keep no state.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Appointment.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
	public class SelfBookConfigurationService : ISelfBookConfigurationService
	{
		private IApiClient _apiClient;
		private IIdentityProvider _identityProvider;
		private ISettingsService _settingsService;

		
		public SelfBookConfigurationService(IApiClient apiClient, IIdentityProvider identityProvider, ISettingsService settingsService)
		{
			_apiClient = apiClient;
			_identityProvider = identityProvider;
			_settingsService = settingsService;
		}

		/// <summary>
		/// On success, the caller's own organisation is put first in CrossOrgAvailableOdsAndNames
		/// under a blank key, labelled with its name plus " (Default)". The server's entries
		/// follow. ImmutableDictionary.AddRange throws if the server already returned that key with
		/// a different name.
		/// </summary>
		public async Task<SelfBookAvailability> GetAvailabilityFromServer()
		{
			OrganisationIdentity org = _identityProvider.GetOrganisation();
			int? orgId = org.ValviRelId;

			if (!orgId.HasValue)
			{
				Log.Warning("Expected org Id to be set when calling 'GetAvailableSlotTypesWithCountFromServer'!");

				return SelfBookAvailability.Empty;
			}

			WrappedHttpResult<SelfBookAvailability> result = await _apiClient.GetSelfBookAvailabilityWithResponse(orgId.Value);

			if (!result.Success)
			{
				Log.Warning("Call to GetAvailabilityFromServer returned failed.");

				return SelfBookAvailability.Empty;
			}

			// Add 'this org' to list
			result.Result.CrossOrgAvailableOdsAndNames = ImmutableDictionary<string, string>
				.Empty
				.Add("", $"{org.Name} (Default)")
				.AddRange(result.Result.CrossOrgAvailableOdsAndNames);

			return result.Result;
		}

		/// <summary>
		/// Returns a new, default SlotTypesAvailability rather than null when the org id is missing
		/// or the call fails. Callers can therefore always read the result.
		/// </summary>
		public async Task<SlotTypesAvailability> GetSlotTypesForCrossOrgBookingFromServer(string targetOdsCode)
			{
			int? orgId = _identityProvider.GetOrganisation().ValviRelId;

			if (!orgId.HasValue)
			{
				Log.Warning("Expected org Id to be set when calling 'GetSlotTypesForCrossOrgBooking'!");

				return new SlotTypesAvailability();
			}

			WrappedHttpResult<SlotTypesAvailability> result = await _apiClient.GetSlotTypesForTargetOrganisationResponse(orgId.Value, targetOdsCode);

			if (!result.Success)
			{
				Log.Warning("Call to GetSlotTypesForCrossOrgBookingFromServer returned failed.");

				return new SlotTypesAvailability();
			}

			return result.Result;
		}

		/// <summary>
		/// Static, so one cache serves every instance and lasts for the whole process. Only
		/// successful server answers are stored here.
		/// </summary>
		private static Dictionary<int, int> _selfBookAllowedScheduleWeeksInFutureCache = new Dictionary<int, int>();

		public async Task<int> GetSelfBookScheduleAllowedWeeksIntoFuture()
		{
			int? valviRelId = _identityProvider.GetOrganisation().ValviRelId;

			if (valviRelId is null)
			{
				Log.Warning("Expected org Id to be set when calling 'GetSelfBookScheduleAllowedWeeksIntoFuture'!");
				return 0;
			}

			// The cache is checked before the approval status, so a value cached earlier is still
			// returned even if the organisation is no longer approved.
			if (_selfBookAllowedScheduleWeeksInFutureCache.TryGetValue(valviRelId.Value, out int valueFromCache))
			{
				return valueFromCache;
			}

			// An unapproved organisation gets 0 without a server call. Because 0 is not cached,
			// the server is asked again once the organisation is approved.
			if (_identityProvider.GetOrganisationStatus().Status != OrganisationUserApprovalStatus.Approved)
			{
				Log.Debug("User is not approved, skipping configuration api call");
				return 0;
			}

			WrappedHttpResult<AppointmentConfiguration> result = await _apiClient.GetAppointmentConfigurationWithResponse(valviRelId.Value);

			// A failed call returns 0 and caches nothing, so the next call tries the server again.
			if (!result.Success)
			{
				return 0;
			}

			int selfBookSchedulingWeeksIntoFuture = result.Result.SelfBookSchedulingWeeksIntoFuture;

			_selfBookAllowedScheduleWeeksInFutureCache[valviRelId.Value] = selfBookSchedulingWeeksIntoFuture;

			return selfBookSchedulingWeeksIntoFuture;
		}

		/// <summary>
		/// Always 7; nothing here reads it from settings or the server.
		/// </summary>
		public int GetLinkExpiryInDays()
		{
			const int linkExpiryDaysDefault = 7;
			return linkExpiryDaysDefault;
		}

		public bool IsSpecificClinicianPatientExperienceChoiceEnabled()
		{
			return _settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.SelfBookEnableSpecificClinicianPerBooking);
		}

		public bool IsCrossOrgBookingEnabled()
		{
			return _settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.HasCrossOrgBooking);
		}

		/// <summary>
		/// True only when both the Appointments and SelfBookConfigurationWebviewV5 features are on.
		/// For example, Appointments on with V5 off gives false.
		/// </summary>
		public bool IsSelfBookConfigurationWebview()
		{
			return
				_settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.Appointments) &&
				_settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.SelfBookConfigurationWebviewV5);
			}

		/// <summary>
		/// Only a null id changes the answer. Any non-null id gives the same result as
		/// IsSelfBookConfigurationWebview.
		/// </summary>
		public bool IsSelfBookConfigurationWebviewOrganisation(int? organisationId)
		{
			if (organisationId is null)
			{
				Log.Information("Expected org Id to be set when opening self book configuration");
				return false;
			} 

			return IsSelfBookConfigurationWebview();
		}
	}
}
