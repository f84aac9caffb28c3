/*
 * Instantiates the real organisation-confirmation view model with a sample connected organisation,
 * a no-op action and an empty disposable. Nothing runs and nothing is released.
 */
using System.Reactive.Disposables;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.OrganisationConfirmation;

namespace valviRel.UI.DesignerViewModels
{
	public class OrganisationConfirmationMockViewModel : OrganisationConfirmationViewModel
	{
		public OrganisationConfirmationMockViewModel() : base(new ConnectedOrganisation("Test Organisation", "T12345", "Dr Terry Tibbs", true), Actions.Empty, Disposable.Empty) { }
	}
}
