/*
 * Binding contract for the activation registration step. The user picks an organisation location
 * from an immutable list of options and enters an OrganisationId that can be null. CanModify gates
 * editing, a spinner button tries the registration, and back and next commands move between steps.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.Guide.Altatec;

public interface IActivationRegisterViewModel
{
    ICommand BackCommand { get; }
    ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; }
    LocationTypeDisplay OrganisationLocation { get; set; }
    int? OrganisationId { get; set; }
    bool CanModify { get; }
    ButtonSpinnerViewModel TryRegisterButton { get; }
    bool ShowNext { get; }
    RelayCommand NextCommand { get; }
    string NextButtonText { get; }
}
