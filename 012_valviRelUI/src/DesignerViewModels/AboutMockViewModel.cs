using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.Shared.Interfaces;
using valviRel.UI.About;
using valviRel.UI.Chain.Styles;
using Valvirel.Library.Extensions;

using System;
using System.Threading.Tasks;

namespace valviRel.UI.DesignerViewModels
{
    public class AboutMockViewModel : AboutViewModel
    {
        public AboutMockViewModel() : base(
           new ApplicationInfo(new Version(2, 18, 5432, 0), DateTime.Now, DateTime.Now),
           "test.com", "1.4.5.6", "1.2.3.4",
            Actions.Empty<string>,
            Actions.Empty,
            () => Task.FromResult(Result.Succeed()),
            Actions.Empty,
            Actions.Empty,
            Actions.Empty,
            null)
        {
            // These assignments run after the base constructor finishes, so they replace any
            // values it set for these properties.
            IsGettingChainVersion = true;
            ChainUpdateAvailable = true;
            ServerError = "Status Code: 407";
            HubState = "Starting";
            HubStateBrush = BrushesHelper.Orange.Intensity100;
        }
    }
}
