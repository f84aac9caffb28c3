/*
 * Binding contract for the troubleshooting guide. The user describes the organisation by choosing
 * a location and a vision region from immutable option lists and entering a Cdb number. The view
 * model then offers a summary, resolution steps, a help command and back and next navigation.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.Guide
{
    public interface ITroubleshootingViewModel
    {
        string SummaryText { get; }

        bool ShowBackCommand { get; }
        ICommand BackCommand { get; }

        ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; }

        ImmutableArray<VisionRegionDisplay> OrganisationVisionRegions { get; }

        LocationTypeDisplay OrganisationLocation { get; set; }
        VisionRegionDisplay OrganisationVisionRegion { get; set; }
        /// <summary>
        /// Being nullable keeps a number that has not been entered distinct from a real value such
        /// as zero.
        /// </summary>
        int? OrganisationCdb { get; set; }
        bool CanModify { get; }

        ImmutableArray<ResolutionStep> Resolutions { get; }

        ICommand OnHelpPress { get; }
        bool ShowNext { get; }
        RelayCommand NextCommand { get; }
        string NextButtonText { get; }
    }
}
