/*
 * Builds a troubleshooting list with one resolution step for each registration error type except
 * None. Each step is wired to no-op actions or to a task that yields a sample failure. The
 * constructor then stages the steps into different states: every button except the last is
 * disabled, one step's command is run, and the step after it is marked busy. The organisation
 * fields carry fixed sample values.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Guide;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class TroubleshootingMockViewModel : ITroubleshootingViewModel
	{
		public TroubleshootingMockViewModel()
		{
			// A task that has already completed with a failed result, shared by the two callbacks
			// that report failure.
			var fail = Task.FromResult<Result>(Result.Fail("Some error here"));

			var resolutions = EnumExtensions.GetValuesExcluding(RegistrationErrorType.None)
				.ToImmutableArray(x => ResolutionStep.FromErrorType(type: PrincipalSystemType.Altatec, errorType: x, () => { }, () => { }, () => fail, () => Task.CompletedTask, () => fail, this));

			// Reversing and then skipping one leaves every step except the last, so only the last
			// step's button stays enabled. With five steps, indices 0 to 3 are disabled.
			resolutions.Reverse().Skip(1).ForEach(x => { x.Button.Enabled = false;});

			// Needs at least three error types besides None, or this index goes negative and
			// throws. With five steps, this runs the command at index 2 and the next line marks
			// index 3 as busy.
			resolutions[resolutions.Length - 3].Button.Command.Execute(null);
			resolutions[resolutions.Length - 2].Button.IsSpinnerActive = true;

			Resolutions = resolutions;
		}

		public string SummaryText => "We can't connect to ALTATEC for one of the following reasons:";
		public bool ShowBackCommand { get; } = true;
		
		public ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; } = LocationTypeDisplay.GetInstancesFor(EnumExtensions.GetValuesExcluding(LocationType.Other));
		public LocationTypeDisplay OrganisationLocation { get; set; } = LocationTypeDisplay.GetInstanceFor(LocationType.Practice);
		/// <summary>
		/// Unlike the activation mock, the region choices here exclude Other.
		/// </summary>
		public ImmutableArray<VisionRegionDisplay> OrganisationVisionRegions { get; set; } = VisionRegionDisplay.GetInstancesFor(EnumExtensions.GetValuesExcluding(VisionRegion.Other));
		public VisionRegionDisplay OrganisationVisionRegion { get; set; } = VisionRegionDisplay.GetInstanceFor(VisionRegion.England);
		public int? OrganisationCdb { get; set; } = 9456;
		public bool CanModify { get; } = true;
		public bool ShowNext { get; } = true;
		public string NextButtonText { get; } = "Next";

		public ICommand BackCommand { get; }

		public ImmutableArray<ResolutionStep> Resolutions { get; }

		public ICommand OnHelpPress { get; }

		public RelayCommand NextCommand { get; }
	}
}
