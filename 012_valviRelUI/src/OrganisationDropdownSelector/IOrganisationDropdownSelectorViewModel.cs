/*
 * Declares what an organisation dropdown binds to: the current organisation, two separate
 * immutable lists of selectable organisations (practice group and other), loading and enabled
 * flags, an icon, an image and an unread count.
 */
using System.Collections.Immutable;
using System.Windows.Media;
using Valvirel.Desktop.Shared.ClickableNotification;
using valviRel.UI.AuthenticationManagement;
using valviRel.UI.ClickableNotification;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;

namespace valviRel.UI.OrganisationDropdownSelector
{
    public interface IOrganisationDropdownSelectorViewModel
    {
        bool IsEnabled { get; }
        bool IsLoading { get; }
        bool ShowPracticeGroupSection { get; }
        SelectableOrganisation CurrentOrganisation { get; }
        ImmutableArray<SelectableOrganisation> PracticeGroupOrganisations { get; }
        ImmutableArray<SelectableOrganisation> OtherOrganisations { get; }

        ImageSource Icon { get; }
        ImageSource Image { get; }

        bool ShowUnreadCount { get; }
        int UnreadCount { get; }
        /// <summary>
        /// IsPopupOpen is the only property with a setter, and ClosePopup is declared beside it.
        /// </summary>
        bool IsPopupOpen { get; set; }
        void ClosePopup();
    }
}
