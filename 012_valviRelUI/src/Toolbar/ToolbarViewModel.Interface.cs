/*
 * Defines the toolbar's bindable surface. It covers window state, login and load state, the
 * signed-in user's initials and brushes, the menu badge, the add-reason icon, tooltip and command,
 * the SyneNor search and dropdown flag, and the message-patient items. There is also a button or
 * command for each workflow the toolbar launches. ChangeCreateNewReasonIcon, the only method,
 * takes a hover flag alongside AddReasonIconResource.
 */
using System.Collections.Generic;
using System.Windows.Input;
using valviRel.UI.SyneNor;

namespace valviRel.UI.Toolbar
{

    /// <summary>
    /// Toolbar state: login, badges, SyneNor search and the buttons that open each workflow.
    /// </summary>
    public interface IToolbarViewModel
    {
        /// <summary>
        /// WindowState is the only member the view can write back.
        /// </summary>
        System.Windows.WindowState WindowState { get; set; }
        bool IsLoggedIn { get; }
        ToolbarLoadState LoadState { get; }
        string LoggedInInitials { get; }
        System.Windows.Media.Brush LoggedInInitialsBrush { get; }
        System.Windows.Media.Brush LoggedInInitialsFillBrush { get; }
        string MenuIconResource { get; }
        string MenuBadgeDisplay { get; }
        System.Windows.Media.Brush MenuBadgeDisplayBrush { get; }
        string AddReasonIconResource { get; }
        string AddReasonTooltip { get; }
        bool IsSyneNorDropdownVisible { get; }
        void ChangeCreateNewReasonIcon(bool isHover);
        ICommand AddReasonCommand { get; }
        SyneNorViewModel SyneNorSearch { get; }
        IEnumerable<MessagePatientToolbarItemViewModel> MessagePatientItems { get; }
        ToolbarButtonViewModel AmbientScribeButton { get; }
        ToolbarButtonViewModel UnifiedInboxButton { get; }
        ToolbarButtonViewModel UnifiedComposeButton { get; }
        ToolbarButtonViewModel ExternalEmailButton { get; }
        ToolbarButtonViewModel UnifiedDirectoryButton { get; }
        ToolbarButtonViewModel LoginButton { get; }
        RelayCommand OpenMessageProfessional { get; }
        RelayCommand OpenTriageRequest { get; }
        /// <summary>
        /// Video call is the only asynchronous command here; the other Open commands are
        /// synchronous RelayCommands.
        /// </summary>
        AsyncRelayCommand OpenVideoCallPatient { get; }
        RelayCommand OpenCallPatient { get; }
        RelayCommand OpenBatchMessage { get; }
        ToolbarButtonViewModel SyneNorButton { get; }
        ICommand ReviewContentCommand { get; }
        ICommand ImportContentCommand { get; }
        ICommand ManageContentUsersCommand { get; }
    }

    /// <summary>
    /// None comes first, so it is the default value of an uninitialised field of this type.
    /// </summary>
    public enum ReasonListItemType
    {
        None,
        ReasonForCalling
    }
}
