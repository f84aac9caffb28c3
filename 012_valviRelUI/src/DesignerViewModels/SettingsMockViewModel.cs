using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.Shared.Interfaces;
using valviRel.UI.Settings;
using Valvirel.Library.Extensions;
using FeatureName = valviRel.Shared.Constants.FeatureName;
using System.Threading.Tasks;

namespace valviRel.UI.DesignerViewModels
{
    public class SettingsMockViewModel : SettingsViewModel
    {
        public SettingsMockViewModel() : base(
            Actions.Empty<FeatureName, bool>,
            () => Task.CompletedTask,
            Actions.Empty<RestartMode>,
            Actions.Empty,
            Actions.Empty<bool>
        )
        {
            // The flag follows the parity of nx: nx 0 gives usingDefaultValue true, 1 gives false,
            // 2 gives true again, so the preview mixes both states.
            FeatureModels.ForEach((x, nx) => x.Refresh(show: true, canBeDisabled: true, usingDefaultValue: nx % 2 == 0));
            ShowAdvanceSettings = true;
            InternalToolsEnabled = true;
            InternalToolsEnabledCommand.Text = "Disable Internal Tools";
            RestartChain.Visible = true;
        }
    }
}
