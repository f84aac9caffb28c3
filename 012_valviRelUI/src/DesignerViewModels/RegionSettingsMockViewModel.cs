/*
 * Builds RegionSettingsViewModel for the designer with no settings service and no scheduler
 * provider. It sets the Healthcall region, shows the reboot option and passes a dialog callback
 * that ignores its argument.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.About;
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using ReactiveUI;
using Sentry;

namespace valviRel.UI.DesignerViewModels
{
    public class RegionSettingsMockViewModel : RegionSettingsViewModel
    {
        public RegionSettingsMockViewModel() : base(None<valviRel.ServiceLayer.Interfaces.ISettingsService>(),
                                                    None<IDesktopSchedulerProvider>(),
                                                    region: PrincipalSystemType.Healthcall,
                                                    shouldShowRebootOption: true,
                                                    showDialog: _ => { })
        {
        }

        /// <summary>
        /// Returns null typed as T, so each null argument in the base call names its parameter
        /// type. The class constraint is what makes null a valid T.
        /// </summary>
        private static T None<T>() where T : class => null;
    }
}
