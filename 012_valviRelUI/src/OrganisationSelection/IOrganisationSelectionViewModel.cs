/*
 * Declares a read-only view of the organisations a user can pick from: the current one, the full
 * immutable list, and flags for loading and enabled state.
 */
using Valvirel.Desktop.Shared.ClickableNotification;
using valviRel.UI.AuthenticationManagement;
using valviRel.UI.ClickableNotification;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using System.Collections.Immutable;

namespace valviRel.UI.OrganisationSelection
{
    public interface IOrganisationSelectionViewModel
    {
        bool IsEnabled { get; }
        bool IsLoading { get; }
        bool ShowCurrentOrganisation { get; }
        SelectableOrganisation CurrentOrganisation { get; }
        ImmutableArray<SelectableOrganisation> Organisations { get; }
        /// <summary>
        /// The empty and non-empty cases are three separate booleans rather than one value derived
        /// in the view.
        /// </summary>
        bool AnyOrganisations { get; }
        bool NoOrganisations { get; }
        bool NoOrganisationsToSwitchTo { get; }
    }
}
