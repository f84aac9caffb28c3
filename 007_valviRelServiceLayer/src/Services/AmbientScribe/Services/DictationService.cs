/*
 * Turns the global start/stop dictation hotkey on or off for an organisation. Two app feature
 * flags are checked first. If either is off, the hotkey is deactivated without calling the DPA
 * service. Otherwise the hotkey is activated only when the DPA service reports the organisation's
 * workspace as signed.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.ServiceLayer.Entities;
using Serilog;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Services
{
    public class DictationService : IDictationService
    {
        private IGlobalHotkeyService _globalHotkeyService;
        private ISettingsService _settingsService;
        private IDpaService _dpaService;

        public DictationService(IGlobalHotkeyService globalHotkeyService,
            ISettingsService settingsService,
            IDpaService dpaService)
        {
            _globalHotkeyService = globalHotkeyService;
            _settingsService = settingsService;
            _dpaService = dpaService;
        }

        public async Task RegisterDictationToggleHotkey(OrganisationIdentity organisationIdentity)
        {
            var appSettings = _settingsService.GetAppSettings();
            var isDictationEnabled = appSettings.EnabledFeatures.IsFeatureEnabled(FeatureName.EnableDictation);
            
            // Reads the ValvirelScribeDesktop feature flag from settings. The signed agreement
            // itself is checked separately through the DPA service below.
            var isPracticeDpaSigned = appSettings.EnabledFeatures.IsFeatureEnabled(FeatureName.ValvirelScribeDesktop);

            if (!isDictationEnabled || !isPracticeDpaSigned)
            {
                _globalHotkeyService.DeactivateHotkey(HotkeyCommand.StartStopDictation);
                return;
            }

            // A null organisation passes a null id, which the DPA service answers with false, so
            // the hotkey is deactivated.
            var dpaSigned = await _dpaService.IsDpaSigned(organisationIdentity?.ValviRelId);

            if (dpaSigned)
            {
                _globalHotkeyService.ActivateHotkey(HotkeyCommand.StartStopDictation);
            }
            else
            {
                _globalHotkeyService.DeactivateHotkey(HotkeyCommand.StartStopDictation);
                Log.Information("[Hotkey] DPA not signed or API call failed. Deactivating StartStopDictation hotkey.");
            }
        }
    }
}
