/*
 * Supplies the organisation selection view with one current organisation and a list of two others,
 * all built by _Create each time a property is read. Every boolean flag returns true, and the list
 * holds one row in a loading state and one idle row.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using valviRel.Desktop.Shared.OrgSelection;
using valviRel.ServiceLayer.Entities.Enums;
using valviRel.UI.OrganisationDropdownSelector;
using valviRel.UI.OrganisationSelection;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class OrganisationSelectionMockViewModel : IOrganisationSelectionViewModel
    {
        public bool IsEnabled => true;
        public bool IsLoading => true;
        public bool ShowCurrentOrganisation => true;
        /// <summary>
        /// Passes its arguments by position: name, code, id 1, and true for isCurrentOrg.
        /// </summary>
        public SelectableOrganisation CurrentOrganisation => _Create("Name 1", "Code 1", 1, true);
        public bool AnyOrganisations => true;
        public bool NoOrganisations => true;
        public bool NoOrganisationsToSwitchTo => true;
        public ImmutableArray<SelectableOrganisation> Organisations
        {
            get
            {
                return ImmutableArray.Create(
                    _Create(name: "Name 2", code: "Code 2", id: 2, isCurrentOrg: false, isRunning: true),
                    _Create(name: "Name 3", code: "Code 3", id: 3, isCurrentOrg: false)
                );
            }
        }

        /// <summary>
        /// Same pattern as the dropdown mock's helper, but with rowSpan 100 and no address;
        /// isRunning turns on the select button's spinner, disables it and sets LoadStatus to
        /// Loading.
        /// </summary>
        private static SelectableOrganisation _Create(
            string name,
            string code,
            int id,
            bool isCurrentOrg,
            bool isRunning = false
        )
        {
            // selectOrganisation yields an observable that completes at once with no status.
            var item = new SelectableOrganisation(
                name: name,
                code: code,
                organisationId: id,
                isCurrentOrg: isCurrentOrg,
                selectOrganisation: () => Observable.Empty<OrganisationLoadStatus>(),
                selectFromPracticeGroup: Actions.Empty<int?>,
                rowSpan: 100,
                removeItem: Actions.Empty<int>
            );

            if (isRunning)
            {
                item.SelectButton.IsSpinnerActive = true;
                item.SelectButton.Enabled = false;
                item.LoadStatus = "Loading";
            }

            return item;
        }
    }
}
