/*
 * Supplies the organisation dropdown with sample organisations built from fixed names, codes and
 * ids: one current organisation, two in the practice group and two others. CurrentOrganisation and
 * both list getters call the private _Create helper on every read, so a binding that reads twice
 * gets new SelectableOrganisation instances each time. IsEnabled and IsLoading both return true.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using valviRel.Desktop.Shared.OrgSelection;
using valviRel.ServiceLayer.Entities.Enums;
using valviRel.UI.OrganisationDropdownSelector;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class OrganisationDropdownSelectorMockViewModel : IOrganisationDropdownSelectorViewModel
    {
        public bool IsEnabled => true;
        public bool IsLoading => true;
        public bool ShowPracticeGroupSection => true;
        public SelectableOrganisation CurrentOrganisation => _Create(name: "Name 1", code: "Code 1", id: 1, isCurrentOrg: true, address: "test address 1");
        public bool ShowUnreadCount => true;
        public int UnreadCount => 1;

        public void ClosePopup()
        {
        }

        public ImmutableArray<SelectableOrganisation> PracticeGroupOrganisations
        {
            get
            {
                // Id 2 passes isRunning, so it is built in a loading state while id 3 stays idle.
                return ImmutableArray.Create(
                    _Create(name: "Name 2", code: "Code 2", id: 2, isCurrentOrg: false, address: "test address 2", isRunning: true),
                    _Create(name: "Name 3", code: "Code 3", id: 3, isCurrentOrg: false, address: "test address 3")
                );
            }
        }

        public ImmutableArray<SelectableOrganisation> OtherOrganisations
        {
            get
            {
                return ImmutableArray.Create(
                    _Create(name: "Name 4", code: "Code 4", id: 4, isCurrentOrg: false, address: "test address 4", isRunning: true),
                    _Create(name: "Name 5", code: "Code 5", id: 5, isCurrentOrg: false, address: "test address 5")
                );
            }
        }

        /// <summary>
        /// Starts true; nothing in this class sets it afterwards.
        /// </summary>
        public bool IsPopupOpen { get; set; } = true;

        public System.Windows.Media.ImageSource Icon => SvgIconsHelper.GetIcon("Line.Chevron.Down", BrushesHelper.GreyScale.Stone);

        public System.Windows.Media.SolidColorBrush BorderColour { get; } = BrushesHelper.GreyScale.Silver;

        public System.Windows.Media.ImageSource? Image => SvgIconsHelper.GetIcon("Line.Cog", BrushesHelper.GreyScale.Stone);

        /// <summary>
        /// Builds a row whose select callback returns an empty observable, one that completes
        /// without emitting a load status, and whose other callbacks come from Actions.Empty. With
        /// isRunning set, it turns the select button's spinner on, disables that button and sets
        /// LoadStatus to the text Loading; otherwise those are left as the constructor sets them.
        /// </summary>
        private static SelectableOrganisation _Create(
            string name,
            string code,
            int id,
            bool isCurrentOrg,
            string address,
            bool isRunning = false
        )
        {
            var item = new SelectableOrganisation
            (
                name: name,
                code: code,
                organisationId: id,
                isCurrentOrg: isCurrentOrg,
                selectOrganisation: () => Observable.Empty<OrganisationLoadStatus>(),
                selectFromPracticeGroup: Actions.Empty<int?>,
                rowSpan: 2,
                removeItem: Actions.Empty<int>,
                address: address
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
