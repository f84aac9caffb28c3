/*
 * Implements the toolbar view-model interface with fixed sample values, so the toolbar can be
 * rendered without live data. Most members are get-only. Those with initializers return constant
 * text, flags and brushes. Those without one stay at their default, so every command is null and
 * flags such as ShowToolbarRedesign are false. Button properties build a fresh
 * ToolbarButtonViewModel on every read, and some set a badge before returning it; WindowState is
 * the only value that can change.
 */
using valviRel.UI.Toolbar;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class ToolbarMockViewModel : IToolbarViewModel
    {
        public bool IsLoggedIn => true;
        /// <summary>
        /// The only settable member; it starts at WindowState.Normal, the enum's default.
        /// </summary>
        public WindowState WindowState { get; set; }
        public string UserStatusText { get; } = "Mickey Mouse";
        public string LoggedInInitials { get; } = "MM";
        public Brush LoggedInInitialsBrush { get; } = BrushesHelper.GreyScale.White;
        /// <summary>
        /// The same white brush as the initials text, so fill and text share one colour.
        /// </summary>
        public Brush LoggedInInitialsFillBrush { get; } = BrushesHelper.GreyScale.White;
        public string MenuIconResource { get; } = "../Resources/Empty-64.png";
        public string AddReasonIconResource { get; } = "../Resources/icons8-plus-math-30-grey.png";
        public string AddReasonTooltip { get; } = "Add content";
        public bool ShowDeveloperSettingOptions { get; } = true;
        public bool ShowOrganisationSwitcher { get; } = true;
        public bool IsMessageDropdownButtonEnabled { get; } = true;
        public bool ShowConnectionStatusBar { get; } = true;
        public bool ShowConnectionStatusBarAtTop { get; } = true;
        public string ShowPendingApprovalBadge { get; } = "Y";
        public string SecondaryText { get; } = "Mickey Mouse";
        public string PrimaryText { get; } = "Valvirel Practice";
        public string SettingsTooltipText { get; } = "Valvirel Practice Mickey Mouse";
        public string UsersToApproveText { get; } = "4 to approve";
        /// <summary>
        /// Reports Normal, yet the issue header and description below still carry sample text.
        /// </summary>
        public ToolbarViewModel.ValidityType ConnectionStatus { get; } = ToolbarViewModel.ValidityType.Normal;
        public string ConnectionIssueHeader { get; } = "Error";
        public string ConnectionIssueDescription { get; } = "Helper text";
        /// <summary>
        /// Expression-bodied, so each read returns a new ToolbarLoadState built with true.
        /// </summary>
        public ToolbarLoadState LoadState => new ToolbarLoadState(true);
        /// <summary>
        /// Has no initializer, so it stays false, unlike the visibility flags above.
        /// </summary>
        public bool IsSyneNorDropdownVisible { get; }
        /// <summary>
        /// Does nothing, so AddReasonIconResource keeps its one fixed path whatever isHover is.
        /// </summary>
        public void ChangeCreateNewReasonIcon(bool isHover) { }
        public ToolbarMockViewModel()
        {
            // Gives MessagePatientItems an empty array so enumerating it never meets null;
            // NewMessageItems gets no such value and stays null.
            MessagePatientItems = new MessagePatientToolbarItemViewModel[0];
        }

        /// <summary>
        /// This command and every command below have neither initializer nor setter, so they are
        /// always null.
        /// </summary>
        public ICommand AddReasonCommand { get; }
        public bool ShowToolbarRedesign { get; }
        /// <summary>
        /// Stays false while ShowConnectionStatusBarAtTop is true.
        /// </summary>
        public bool ShowConnectionStatusBarAtBottom { get; }
        public ICommand ConnectionIssueHelpCommand { get; }
        public SyneNor.SyneNorViewModel SyneNorSearch { get; }
        public IEnumerable<MessagePatientToolbarItemViewModel> MessagePatientItems { get; }
        public RelayCommand OpenMessageProfessional { get; }
        public RelayCommand OpenTriageRequest { get; }
        public AsyncRelayCommand OpenVideoCallPatient { get; }
        public RelayCommand OpenCallPatient { get; }
        public RelayCommand OpenBatchMessage { get; }
        public IEnumerable<MenuItemViewModel> NewMessageItems { get; }
        public ToolbarButtonViewModel SyneNorButton
        {
            get
            {
                // A new button is built on each get, so a BadgeDisplay changed on a returned
                // button is not seen by the next read.
                var button = ToolbarButtonViewModel.CreateVisible(null, null, null);
                button.BadgeDisplay = "8";
                return button;
            }
        }
        public ToolbarButtonViewModel LoginButton
        {
            get
            {
                var button = ToolbarButtonViewModel.CreateVisible(null, null, null);
                button.BadgeDisplay = "8";
                return button;
            }
        }
        /// <summary>
        /// No badge is set here, unlike UnifiedInboxButton, which builds the same icon with badge
        /// "8".
        /// </summary>
        public ToolbarButtonViewModel AmbientScribeButton => ToolbarButtonViewModel.CreateVisible(
            null, SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White), null);
        public ToolbarButtonViewModel UnifiedInboxButton
        {
            get
            {
                var button = ToolbarButtonViewModel.CreateVisible(
                    null, SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White), null);
                button.BadgeDisplay = "8";
                return button;
            }
        }
        public ToolbarButtonViewModel UnifiedComposeButton => ToolbarButtonViewModel.CreateVisible(
            null, SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White), null);
        public ToolbarButtonViewModel ExternalEmailButton
        {
            get
            {
                var button = ToolbarButtonViewModel.CreateVisible(
                    null, SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White), null);
                // The only button whose badge differs from the "8" used elsewhere.
                button.BadgeDisplay = "2";
                return button;
            }
        }
        public ToolbarButtonViewModel UnifiedDirectoryButton => ToolbarButtonViewModel.CreateVisible(
            null, SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White), null);
        /// <summary>
        /// Constant badge text, paired with a red brush from the helper that supplies the white
        /// brushes above.
        /// </summary>
        public string MenuBadgeDisplay => "2";
        public Brush MenuBadgeDisplayBrush => BrushesHelper.Red.Intensity100;
        public ICommand ReviewContentCommand { get; }
        public ICommand ImportContentCommand { get;  }
        public ICommand ManageContentUsersCommand { get; }
    }
}
