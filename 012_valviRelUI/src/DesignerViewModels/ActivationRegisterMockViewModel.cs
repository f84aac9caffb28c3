/*
 * Supplies fixed sample values for the activation-register view model interface, so the form can
 * render without any services behind it. The register button is built already in its spinning
 * state. The back and next commands are never assigned and stay null.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Guide.Altatec;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class ActivationRegisterMockViewModel : IActivationRegisterViewModel
	{
		public ActivationRegisterMockViewModel()
		{
			TryRegisterButton = new ButtonSpinnerViewModel(null, true, "Register");
			// Set after the button is built, so the view shows the register button in its busy
			// state from the start.
			TryRegisterButton.IsSpinnerActive = true;
		}

		/// <summary>
		/// Location choices are every LocationType value except Other, while the region list below
		/// takes every VisionRegion value with no exclusion.
		/// </summary>
		public ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; } = LocationTypeDisplay.GetInstancesFor(EnumExtensions.GetValuesExcluding(LocationType.Other));
		public LocationTypeDisplay OrganisationLocation { get; set; } = LocationTypeDisplay.GetInstanceFor(LocationType.Practice);
		public ImmutableArray<VisionRegionDisplay> OrganisationVisionRegions { get; } = VisionRegionDisplay.GetInstancesFor(EnumExtensions.GetValues<VisionRegion>());
		public int? OrganisationId { get; set; } = 9456;
		public bool CanModify { get; } = true;
		public bool ShowNext { get; } = true;
		public string NextButtonText { get; } = "Next";

		public ICommand BackCommand { get; }

		public ButtonSpinnerViewModel TryRegisterButton { get; }

		public RelayCommand NextCommand { get; }
	}
}
