/*
 * Gives the directory view fixed header and message text and a mail icon in the Blue Intensity100
 * brush, with both the spinner and the select-email button hidden. The four command properties and
 * ContactsListView are never assigned. Each of them is null, so every binding to them receives
 * null.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail;
using Valvirel.Library.Extensions;
using System.Windows.Data;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class DirectoryMockViewModel : IDirectoryViewModel
    {
        public RelayCommand OnFooterClickCommand { get; }

        public string ResultsHeaderTitle => "All contacts";

        public RelayCommand<EmailContact> ContactClickedCommand { get; }

        public RelayCommand<EmailContact> DetailsClickedCommand { get; }

        public string SelectEmailButtonText => "Email anyway";

        public bool ShowSelectEmailButton => false;

        public bool ShowSpinner => false;

        public RelayCommand NonContactSelected { get; }

        public string NoContactsMessage => "Contact not found";

        public string ResultsHeaderInfo => "Your Practice Directory";

        public ListCollectionView ContactsListView { get; }

        public ImageSource ContactIcon { get; } = SvgIconsHelper.GetIcon("Line.Mail", BrushesHelper.Blue.Intensity100);
    }
}
