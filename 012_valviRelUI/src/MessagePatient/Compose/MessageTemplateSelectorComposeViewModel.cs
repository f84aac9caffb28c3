/*
 * Drives the template picker in the patient-message compose area. It has two modes: a searchable
 * drop-down list, and a browser that shows a rendered preview of one template. Two observables
 * keep the data in step on the dispatcher. The service's template list fills _allItems, and the
 * message state supplies the applied template id and the out-of-hours result. The static helpers
 * turn _allItems into grouped rows through filter, search, section and folder steps. Picking a row
 * calls ApplyPatientMessageTemplate, and the shown selection then follows the next message state.
 * The browser flow runs OpenBrowser, then _HandleUpdatedTemplate to build the preview, then
 * _SelectAndApplyTemplate, then _CloseBrowser. Dispose must be called to drop the subscriptions.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls.Dialogs;
using valviRel.ServiceLayer.Entities;
using MessageTemplate = valviRel.ServiceLayer.Entities.MessageTemplate;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.Library.Extensions.Poll;
using valviRel.ServiceLayer.Chain.Events.MessagePatient;
using valviRel.ServiceLayer.EventBusses;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.UI.Shared;
using Serilog.Events;
using static valviRel.UI.MessagePatient.Compose.ComposeConstants.Icons;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Builds its rows in the _GetFilteredItems override, not through the filter function passed to
    /// the base constructor, which yields nothing. The item action given to the base runs the
    /// chosen row's own Command, when it has one.
    /// </summary>
    public class MessageTemplateSelectorComposeViewModel : AutoCompleteTextBoxViewModel<MessageTemplateComposeItemViewModel>,
        IMessageTemplateSelectorComposeViewModel
    {
        private readonly DrawingImage _removeIcon;
        private readonly DrawingImage _backIcon;
        private readonly DrawingImage _previewIcon;
        private readonly IDisposable _disposable;
        private readonly ButtonBrushDrawingImageViewModel _allButton;
        private readonly ButtonBrushDrawingImageViewModel _pathwaysButton;
        private readonly ButtonBrushDrawingImageViewModel _floreysButton;
        private ButtonDrawingImageViewModel _removeTemplateButton;
        /// <summary>
        /// The active filter tab. Closing the popup or the browser puts it back to None.
        /// </summary>
        private FilterType _filterType = FilterType.None;
        /// <summary>
        /// The latest template snapshot, replaced whole on each emission. Every lookup by id in
        /// this class searches it.
        /// </summary>
        private ImmutableArray<MessageTemplate> _allItems = ImmutableArray<MessageTemplate>.Empty;
        /// <summary>
        /// Title of the template shown as selected, or null. Closing the popup or the browser
        /// writes it back into Text, so leftover search text does not stay in the box.
        /// </summary>
        private string _startingText;
        /// <summary>
        /// Search text saved by ClosePopup. OpenBrowser reuses it when Text is null and nothing is
        /// selected, and _CloseBrowser clears it.
        /// </summary>
        private string _browserStartingText = null;
        /// <summary>
        /// Id of the template shown as selected in the box. It mirrors the applied template, and
        /// _SelectItem is the only place that sets it.
        /// </summary>
        private string _selectedItemId = null;
        /// <summary>
        /// Id of the template being previewed in the browser. It is null whenever the browser is
        /// closed.
        /// </summary>
        private string _currentBrowserItemId = null;
        /// <summary>
        /// Changes how rows are built, which analytics origin is reported, and how the highlight is
        /// restored after each refresh.
        /// </summary>
        private bool _isBrowserOpen = false;
        private bool _isPopupOpenWithoutBrowser = false;
        private bool _showUpgradeToPlusButton = false;
        private readonly ICommand _upgradeToPlus;
        private readonly Action _fnCloseTemplateBrowser;
        private readonly Action _fnOpenTemplateBrowser;
        private readonly IMessagePatientService _messagePatientService;
        private readonly IDialogService _dialogService;
        private readonly SessionKey _sessionKey;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// The last out-of-hours result from the message state. Every apply or clear call passes it
        /// back to the service unchanged.
        /// </summary>
        private OutOfHoursDelayResult _outOfHoursDelayResult;
        private IMessageTemplateBrowserPreviewViewModel _templatePreview;

        private ButtonDrawingImageViewModel _floreySupportUrlButton;
        private ButtonViewModel _selectTemplateButton;
        private readonly AnalyticsTemplateTracker _templateTracker;

        public MessageTemplateSelectorComposeViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IChainWebAppService chainWebAppService,
            IMessagePatientService messagePatientService,
            IUriOpenerService uriOpenerService,
            ISettingsService settingsService,
            SessionKey sessionKey,
            IObservable<MessagePatientState> obsMessagePatientState,
            Action fnCloseTemplateBrowser,
            Action fnOpenTemplateBrowser,
            IDialogService dialogService)
            : base(schedulerProvider, _ => Enumerable.Empty<MessageTemplateComposeItemViewModel>(),
                item => item.Command?.Execute(null), () => false, Actions.Empty, "Search templates")
        {
            _messagePatientService = messagePatientService;
            _uriOpenerService = uriOpenerService;
            _settingsService = settingsService;
            _sessionKey = sessionKey;
            _fnCloseTemplateBrowser = fnCloseTemplateBrowser;
            _fnOpenTemplateBrowser = fnOpenTemplateBrowser;
            _dialogService = dialogService;
            // A single tracker instance records every analytics event raised from this view model.
            _templateTracker = valviRel.ServiceLayer.Services.DesktopAnalytics.Tracker.Templates();
            _removeIcon = SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Metal);
            _backIcon = SvgIconsHelper.GetIcon("Line.Arrow.Left", BrushesHelper.GreyScale.Metal);
            _previewIcon = SvgIconsHelper.GetIcon("Line.Open-window", BrushesHelper.GreyScale.Metal);
            // The plan is the organisation's: the upgrade opens the organisation's management page.
            _upgradeToPlus = new AsyncRelayCommand(() => PerformSafe.PerformTask(chainWebAppService.OpenManagePractice,
                "Failed to open manage practice", LogEventLevel.Error));

            (_allButton, _floreysButton, _pathwaysButton) = _CreateFilterButtons();
            FilterButtons = ImmutableArray.Create(_allButton, _floreysButton, _pathwaysButton);
            // Starts disabled with no command. _SelectItem replaces it with a working button once
            // a template is selected.
            RemoveTemplateButton = new ButtonDrawingImageViewModel(null, false, null, _removeIcon, "Clear selected template");
            // Tells the host before switching modes. OpenBrowser then sets browser state and
            // rebuilds the list.
            BrowseButton = new ButtonViewModel(new RelayCommand(() =>
            {
                _templateTracker.TrackOpenedTemplateBrowser(AnalyticPropertyValue.AppOrigin.MessageTemplateSelectorBrowseIcon);
                _fnOpenTemplateBrowser();
                OpenBrowser();
            }), "Browse");
            // Going back to the message discards the preview without applying anything.
            CloseBrowserButton = new ButtonDrawingImageViewModel(new RelayCommand(() =>
            {
                _templateTracker.TrackClosedTemplateBrowser();
                _CloseBrowser();
            }), true, null, _backIcon, "Back to message");
            // The two create commands differ only in the analytics origin they report. Both open
            // the template management page.
            CreateTemplateCommand = _GetCreateTemplateCommand(chainWebAppService, false);
            CreateTemplateButton = new ButtonDrawingImageViewModel(_GetCreateTemplateCommand(chainWebAppService, true), true,
                "Create template", null);
            UpgradeToPlusButton = new ButtonViewModel(_upgradeToPlus, "Upgrade");

            // New templates rerun the search; the applied template follows the message state, so a
            // template applied elsewhere shows here too.
            var sub1 = messagePatientService.GetObservableMessagePatientTemplates()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(templates =>
                {
                    // _SelectAppliedTemplate runs before RefreshSearch so that _selectedItemId is
                    // current when _AfterUpdateItems highlights the matching row.
                    _allItems = templates;
                    _SelectAppliedTemplate();
                    RefreshSearch();
                });
            var sub2 = obsMessagePatientState
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(state =>
                {
                    // Kept for later apply and clear calls, which need the latest out-of-hours
                    // result.
                    _outOfHoursDelayResult = state.MessagesState.OutOfHoursDelayResult;
                    _appliedTemplateId = state.MessagesState.SelectedMessageTemplate?.Id;
                    _SelectAppliedTemplate();
                });
            // Both subscriptions belong to this composite and are released together in Dispose.
            _disposable = new CompositeDisposable(sub1, sub2);
        }

        /// <summary>
        /// The id the message state reports as applied. It is null when no template is applied.
        /// </summary>
        private string _appliedTemplateId;

        /// <summary>
        /// Shows the template the message state has applied, once the listed templates hold it;
        /// a template not listed (such as the custom one) shows as none.
        /// </summary>
        private void _SelectAppliedTemplate()
        {
            var applied = _allItems.FirstOrDefault(x => x.Id == _appliedTemplateId);
            // Comparing ids first keeps an unchanged selection from being rebuilt on every state
            // emission. Example: the state applies an unlisted id while "abc" is shown. Then
            // applied is null, null differs from "abc", and _SelectItem(null) clears the box.
            if (applied?.Id != _selectedItemId)
            {
                _SelectItem(applied);
            }
        }


        /// <summary>
        /// isBrowser only picks the analytics origin. The command that runs is the same in both
        /// cases.
        /// </summary>
        private AsyncRelayCommand _GetCreateTemplateCommand(IChainWebAppService chainWebAppService,
            bool isBrowser)
        {
            return new AsyncRelayCommand(async () =>
            {
                _templateTracker.TrackCreateNewTemplate(isBrowser
                    ? AnalyticPropertyValue.AppOrigin.MessageTabTemplateBrowserEnterTemplateSearch
                    : AnalyticPropertyValue.AppOrigin.MessageTemplateSelectorCreateTemplate, AnalyticPropertyValue.ProductOrigin.Chain);

                await _OpenManageTemplates(chainWebAppService);
            });
        }

        /// <summary>
        /// Changes only the shown selection and does not apply the template to the message. When
        /// nothing matches, the current selection stays as it is.
        /// </summary>
        public void SelectItemMatching(Func<MessageTemplate, bool> fnIsMatch)
        {
            var item = _allItems.FirstOrDefault(fnIsMatch);
            if (item != null)
            {
                _SelectItem(item);
            }
        }

        private void _SelectItem(MessageTemplate selectedItem)
        {
            _startingText = selectedItem?.Title;
            _selectedItemId = selectedItem?.Id;
            
            // When clearing while the list popup is open, the typed search text is kept. In every
            // other case the box empties.
            string emptyText = IsPopupOpenWithoutBrowser ? Text : string.Empty;
            Text = selectedItem?.Title ?? emptyText;
            
            // The command captures this template for analytics. It clears by applying a null
            // template, and the box updates when the message state next emits.
            RelayCommand removeTemplateCommand = selectedItem != null
                    ? new RelayCommand((() =>
                        {
                            var templateType = TemplateSelectorHelpers.GetTemplateType(selectedItem.Source);
                            _templateTracker.TrackClearTemplate(selectedItem.Title,
                                selectedItem.Source.GetAnalyticsName(), templateType);
                            
                            _messagePatientService.ApplyPatientMessageTemplate(_sessionKey, null, _outOfHoursDelayResult);
                        }))
                    : null;
            // A new button instance goes through SetProperty so bindings are told the button
            // changed.
            RemoveTemplateButton = new ButtonDrawingImageViewModel(removeTemplateCommand, selectedItem != null, null,
                _removeIcon, "Clear selected template");
        }
        

        public ImmutableArray<ButtonBrushDrawingImageViewModel> FilterButtons { get; }

        public ButtonDrawingImageViewModel RemoveTemplateButton
        {
            get => _removeTemplateButton;
            private set => SetProperty(ref _removeTemplateButton, value);
        }

        public override void Dispose()
        {
            // The subscriptions are dropped before the base is disposed, so no emission can reach
            // a disposed base.
            _disposable.Dispose();
            base.Dispose();
        }
        
        public override void ClosePopup()
        {
            // Saves the search text for a later OpenBrowser, then puts the selected title back.
            _browserStartingText = Text;
            Text = _startingText;
            // Passing false skips filter analytics for this automatic reset. _SetSelectedFilter
            // also reruns the search.
            _SetSelectedFilter(FilterType.None, false);
            FocusManager.IsFocused = false;
            IsPopupOpen = false;
            IsPopupOpenWithoutBrowser = false;
        }
        
        protected override System.Collections.Generic.IEnumerable<MessageTemplateComposeItemViewModel> _GetFilteredItems(
            string searchTerm)
        {
            // A row picked from the list is applied at once, with no overwrite confirmation,
            // unlike the browser path. The last argument is true outside the browser, so
            // unavailable Florey rows are built disabled.
            var items =  _FilterItemsToDisplay(_allItems, searchTerm, 
                selectedTemplate =>
                {
                    var templateType = TemplateSelectorHelpers.GetTemplateType(selectedTemplate.Source);
                    _templateTracker.TrackSelectedTemplateOption(AnalyticPropertyValue.AppOrigin.MessageTemplateSelector,
                        selectedTemplate.Title, selectedTemplate.Source.GetAnalyticsName(), templateType,
                        selectedTemplate.Source != MessageTemplate.MessageTemplateSource.User,
                        selectedTemplate.Path.GetDisplay(), AnalyticPropertyValue.ProductOrigin.Chain, withMergeField: false);
                    
                    _messagePatientService.ApplyPatientMessageTemplate(_sessionKey, selectedTemplate, _outOfHoursDelayResult);
                }, _filterType, _PreviewIconCommand, !_isBrowserOpen);
            
            return items;
        }

        protected override void _AfterUpdateItems()
        {
            // In the browser, the highlight stays on the previewed template. When none is
            // previewed yet, the first enabled item row is highlighted instead. The preview itself
            // is built from _currentBrowserItemId.
            if (_isBrowserOpen)
            {
                SelectedItem = _currentBrowserItemId != null
                    ? PossibleItems.FirstOrDefault(x => x.ItemId == _currentBrowserItemId)
                    : PossibleItems.FirstOrDefault(x => x.IsEnabled && x.IsItem);
                
                _HandleUpdatedTemplate(_currentBrowserItemId);
            }
            else if (_selectedItemId != null)
            {
                // Outside the browser, the row of the selected template is highlighted after each
                // refresh, if it is still listed.
                SelectedItem = PossibleItems.FirstOrDefault(x => x.ItemId == _selectedItemId);
            }
        }

        public bool IsPopupOpenWithoutBrowser
        {
            get => _isPopupOpenWithoutBrowser;
            set => SetProperty(ref _isPopupOpenWithoutBrowser, value);
        }

        public IMessageTemplateBrowserPreviewViewModel TemplatePreview
        {
            get => _templatePreview;
            private set => SetProperty(ref _templatePreview, value);
        }

        public ButtonViewModel BrowseButton { get; }
        public ButtonDrawingImageViewModel CloseBrowserButton { get; }

        public ButtonDrawingImageViewModel CreateTemplateButton { get; }
        
        public AsyncRelayCommand CreateTemplateCommand { get; }

        public ButtonViewModel SelectTemplateButton
        {
            get => _selectTemplateButton;
            private set => SetProperty(ref _selectTemplateButton, value);
        }
        
        public bool ShowUpgradeToPlusButton
        {
            get => _showUpgradeToPlusButton;
            private set => SetProperty(ref _showUpgradeToPlusButton, value);
        }

        public ButtonDrawingImageViewModel FloreySupportUrlButton
        {
            get => _floreySupportUrlButton;
            private set => SetProperty(ref _floreySupportUrlButton, value);
        }

        public ButtonViewModel UpgradeToPlusButton { get; }

        /// <summary>
        /// Runs only in the browser. Moving the highlight onto another row changes the previewed
        /// template, while a null highlight keeps the current preview.
        /// </summary>
        protected override void _AfterSelectItem()
        {
            if (_isBrowserOpen)
            {
                if (SelectedItem != null && SelectedItem.ItemId != _currentBrowserItemId)
                {
                    _currentBrowserItemId = SelectedItem.ItemId;
                }
                
                _HandleUpdatedTemplate(_currentBrowserItemId);
            }
        }

        private void _HandleUpdatedTemplate(string selectedItemId)
        {
            // Returns early for an unknown id or for the template already on show. Repeated calls
            // from refresh and selection therefore do not render the preview again.
            var template = _allItems.FirstOrDefault(x => x.Id == selectedItemId);
            if (template == null || template.Id == TemplatePreview?.TemplateId)
            {
                return;
            }
            
            // The preview is rendered before the buttons are built, because the support-article
            // button reads from these previews.
            var previews = _messagePatientService.RenderTemplatePreview(_sessionKey, template);
            
            // _CanSelectTemplate reads _currentBrowserItemId rather than the argument, so callers
            // must set that field first.
            SelectTemplateButton = new ButtonViewModel(new AsyncRelayCommand(_SelectAndApplyTemplate),
                    "Select this template", string.Empty, true, _CanSelectTemplate());
            // Only the PlusUpgradeRequired state shows the upgrade button. Every other state,
            // including null, hides it.
            ShowUpgradeToPlusButton = template.FloreyAvailabilityState == FloreyTemplate.FloreyAvailabilityState.PlusUpgradeRequired;
            TemplatePreview = new MessageTemplateBrowserPreviewViewModel(_upgradeToPlus, previews, template);

            var icon = SvgIconsHelper.GetIcon("Line.Browser", BrushesHelper.GreyScale.Metal);
            // Applies only when the feature flag is on and the source is exactly Florey.
            // CustomOrganisationFlorey templates take the support-article branch instead.
            if (_settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.FloreyQuestionWebFilteringEnabled) && 
                template.Source == MessageTemplate.MessageTemplateSource.Florey)
            {
                // The button is declared before it is assigned so the lambda can reach it. This
                // lets it disable itself while the URL is being fetched.
                ButtonDrawingImageViewModel button = null;
                button = new ButtonDrawingImageViewModel(new AsyncRelayCommand(async () =>
                {
                    button.Enabled = false;
                    try
                    {
                        _templateTracker.TrackPreviewQuestionnaire(template.Title); 
                        var url = await _messagePatientService.TryGetFloreyPreviewUrl(_sessionKey, template);
                        // A null URL means the click opens nothing, though the preview event is
                        // still tracked.
                        if (url != null)
                        {
                            _uriOpenerService.Open(url);
                        }
                    }
                    finally
                    {
                        // The finally block re-enables the button even when the URL fetch throws.
                        button.Enabled = true;
                    }
                }), true, "Preview questions", icon, String.Empty);
                FloreySupportUrlButton = button;
            }
            else
            {
                // Uses the support article from the first preview. When there is none, no button
                // is shown.
                var floreySupportUrl = previews.FirstOrDefault()?.FloreySupportArticle;
                var button = floreySupportUrl != null
                    ? new ButtonDrawingImageViewModel(new RelayCommand(() =>
                    {
                        var launchableUrl = UrlMatches.CreateLaunchableUrl(floreySupportUrl);
                        // The URL opens and the view is tracked only when CreateLaunchableUrl
                        // returns a non-empty value.
                        if (!launchableUrl.IsNullOrEmpty())
                        {
                            _templateTracker.TrackViewQuestionnaire(template.Title);
                            _uriOpenerService.Open(launchableUrl);
                        }
                    }), true, "View questionnaire", icon, string.Empty)
                    : null;
                FloreySupportUrlButton = button;
            }
        }

        public void OpenBrowser()
        {
            // With a template selected, the box is cleared so the browser lists everything. With
            // none selected, it keeps Text, then the saved browser text, then empty. Example:
            // nothing selected, Text null and the saved text "asth" gives "asth".
            Text = _selectedItemId == null ? Text ?? _browserStartingText ?? string.Empty : string.Empty;
            FocusManager.IsFocused = true;
            _isBrowserOpen = true;
            // A template already being previewed survives a reopen. Otherwise the browser starts
            // on the selected template.
            _currentBrowserItemId = _currentBrowserItemId ?? _selectedItemId;
            IsPopupOpenWithoutBrowser = false;
            // The search reruns last, so the rebuild sees _isBrowserOpen set and builds rows in
            // browser mode.
            RefreshSearch();
        }

        private void _CloseBrowser()
        {
            // Restores the selected title, so the text typed into the browser search is dropped.
            Text = _startingText;
            _browserStartingText = null;
            _SetSelectedFilter(FilterType.None, false);
            FocusManager.IsFocused = false;
            TemplatePreview = null;
            FloreySupportUrlButton = null;
            _isBrowserOpen = false;
            _currentBrowserItemId = null;
            // If the popup is still open, it falls back to plain list mode.
            IsPopupOpenWithoutBrowser = IsPopupOpen;
            // The host is told last, after all browser state here has been reset.
            _fnCloseTemplateBrowser();
        }

        private void _PreviewIconCommand(string itemId)
        {
            _templateTracker.TrackOpenedTemplateBrowser(AnalyticPropertyValue.AppOrigin.MessageTemplateSelectorBrowseIcon);
            _fnOpenTemplateBrowser();
            
            // OpenBrowser may carry over an older previewed id, so the clicked id overwrites it
            // next.
            OpenBrowser();
            SelectedItem = PossibleItems.FirstOrDefault(x => x.ItemId == itemId);
            // The id has to be set before _HandleUpdatedTemplate, because _CanSelectTemplate reads
            // it to enable the select button.
            _currentBrowserItemId = itemId;
            _HandleUpdatedTemplate(itemId);
        }

        private async Task _SelectAndApplyTemplate()
        {
            var selectedTemplate = _allItems.FirstOrDefault(x => x.Id == _currentBrowserItemId);
            if (selectedTemplate != null)
            {
                // Nothing happens if the user keeps an edited draft. The browser then stays open
                // on the same preview.
                if (await ShouldApplyTemplate())
                {
                    // On this path, templates from both User and Organisation sources count as not
                    // preset.
                    _templateTracker.TrackSelectedTemplate(_GetOrigin(), selectedTemplate.Title,
                        selectedTemplate.Source.GetAnalyticsName(), isPresetTemplate: selectedTemplate.Source != MessageTemplate.MessageTemplateSource.User && selectedTemplate.Source != MessageTemplate.MessageTemplateSource.Organisation,
                        templateGroup: selectedTemplate.Path.GetDisplay());
                    _messagePatientService.ApplyPatientMessageTemplate(_sessionKey, selectedTemplate, _outOfHoursDelayResult);
                    // Shows the title straight away rather than waiting for the message state.
                    // _CloseBrowser then writes this new title back into Text.
                    _SelectItem(selectedTemplate);
                    _CloseBrowser();
                }
            }
        }

        private bool _CanSelectTemplate()
        {
            // Returns false when nothing is being previewed.
            var currentBrowserTemplate = _allItems.FirstOrDefault(x => x.Id == _currentBrowserItemId);
            if (currentBrowserTemplate == null)
            {
                return false;
            }

            // Only the three blocked availability states are refused. A null state, such as a
            // non-Florey template, passes the test, and so does PlusUpgradeRequired.
            return currentBrowserTemplate.FloreyAvailabilityState
                is not FloreyTemplate.FloreyAvailabilityState.NotAvailable
                and not FloreyTemplate.FloreyAvailabilityState.PlusUpgradeRequiredAndTierTwoVisitRequired
                and not FloreyTemplate.FloreyAvailabilityState.Version2NotAvailableOnClinicalCatalogue;
        }

        public async Task<bool> ShouldApplyTemplate()
        {
            // An unedited message takes the template at once. An edited one needs the user to
            // confirm.
            var shouldApply = !_messagePatientService.HasMessageBeenEdited(_sessionKey);
            if (!shouldApply)
            {
                shouldApply = await _ConfirmTemplateTextOverwrite();
            }

            return shouldApply;

            async Task<bool> _ConfirmTemplateTextOverwrite()
            {
                // The button roles are swapped. Affirmative is labelled "Back to message" and is
                // also what a cancel returns, so only Negative counts as consent.
                var result = await _dialogService.CreateMessageDialog(
                    "This template will replace your already drafted message?",
                    "We can see you've already started writing a message. Selecting a template will replace any message you've already drafted.",
                    MessageDialogStyle.AffirmativeAndNegative, _ =>  MessageDialogResult.Canceled,
                    new MetroDialogSettings()
                    {
                        DialogResultOnCancel = MessageDialogResult.Affirmative,
                        NegativeButtonText = "Continue with template",
                        AffirmativeButtonText = "Back to message",
                    });

                var confirmed = result == MessageDialogResult.Negative;
                // The analytics type comes from the template currently shown as selected, not the
                // one previewed. It is null when none is selected.
                var selectedTemplate = _allItems.FirstOrDefault(x => x.Id == _selectedItemId);
                var templateType = selectedTemplate?.Source.GetAnalyticsName();
                if (confirmed)
                {
                    _templateTracker.TrackTemplateUpdateConfirm(_GetOrigin(), templateType);
                } 
                else
                {
                    _templateTracker.TrackTemplateUpdateCancel(_GetOrigin(), templateType);
                }
                
                return confirmed;
            }
        }
        
        private static Task _OpenManageTemplates(IChainWebAppService chainWebAppService)
        {
            // Failures are logged at Error level through PerformSafe instead of reaching the
            // command.
            return PerformSafe.PerformTask(chainWebAppService.OpenManageUserTemplates,
                "Failed to open manage user templates", LogEventLevel.Error);
        }

        private static ImmutableArray<MessageTemplateComposeItemViewModel> _FilterItemsToDisplay(
            ImmutableArray<MessageTemplate> allItems,
            string search,
            Action<MessageTemplate> fnSelectTemplate,
            FilterType filterType,
            Action<string> previewIconCommand,
            bool isSelector)
        {
            // First applies the filter tab. The search then matches against the title, the source
            // name and every folder name on the template's path.
            var itemsToDisplay =
                _ApplyFilter(allItems, filterType)
                    .FilterWithSearches(z =>
                        new[] { z.Title, z.Source.ToString() }
                            .Concat(z.Path.Folders.Select(y => y.Name))
                            .ToImmutableArray(),
                        search)
                    .GroupBy(mt =>
                    {
                        // Sections are keyed by header and ordered by _GetOrder. A blank header
                        // would take the lowest order, -1.
                        var highLevelFolder = _GetHeader(mt);
                        return (highLevelFolder, order: highLevelFolder == string.Empty ? -1 : _GetOrder(mt.Source));
                    })
                    .OrderBy(x => x.Key.order)
                    .SelectMany(x =>
                    {
                        // Each section begins with its title row. Folder groups follow, sorted by
                        // path display, and each has a header row above its templates, which are
                        // sorted by source and title.
                        var result = _GenerateSectionTitle(x.Key.highLevelFolder);
                        var builder = result.ToBuilder();
                        foreach (var grouping in x.GroupBy(y => y.Path.GetDisplay())
                                     .OrderBySafe(d => d.Key))
                        {
                            var folderHeader = _GenerateHeader(grouping.Key);
                            var templatesForThisHeader = grouping
                                .OrderBy(template => template, MessageTemplateSourceAndTitleComparer.Instance)
                                .Select(template =>
                                {
                                    // The custom template never appears as a row.
                                    // FilterNotNullImmutableArray removes the null returned here.
                                    if (template.Id == valviRel.Domain.MultiMessageTemplate.CustomTemplate.Id)
                                    {
                                        return null;
                                    }

                                    return _GetMessageTemplateComposeItemViewModel(template, fnSelectTemplate, previewIconCommand, isSelector);
                                }).FilterNotNullImmutableArray();

                            builder.AddRange(folderHeader);
                            builder.AddRange(templatesForThisHeader);
                        }

                        return builder.AsEnumerable();
                    })
                    .ToImmutableArray();

            // Also fires when there are no templates at all. The message quotes the search text
            // even when that text is empty.
            if (itemsToDisplay.IsEmpty)
            {
                return ImmutableArray.Create(
                    MessageTemplateComposeItemViewModel.CreatePlaceholder(
                        $"Sorry, we can't find any results for '{search}'. Please try again."));
            }

            return itemsToDisplay;
        }

        private static ImmutableArray<MessageTemplate> _ApplyFilter(ImmutableArray<MessageTemplate> allItems,
            FilterType filterType)
        {
            // Any filter value outside the three cases throws ArgumentOutOfRangeException.
            return filterType switch
            {
                FilterType.None => allItems,
                FilterType.Pathways => allItems.FilterToImmutableArray(template =>
                    template.Source == MessageTemplate.MessageTemplateSource.Pathway),
                FilterType.Floreys => allItems.FilterToImmutableArray(template =>
                    MessageTemplate.IsFloreyTemplate(template.Source)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private static MessageTemplateComposeItemViewModel _GetMessageTemplateComposeItemViewModel(MessageTemplate template,
            Action<MessageTemplate> fnSelectTemplate,
            Action<string> previewIconCommand,
            bool isSelector)
        {
            // User and Organisation templates become single-message rows and Pathway templates
            // become multi-message rows. The three Florey-like sources depend on mode and
            // availability.
            switch (template.Source)
            {
                case MessageTemplate.MessageTemplateSource.User:
                case MessageTemplate.MessageTemplateSource.Organisation:
                    return MessageTemplateComposeItemViewModel.CreateSingleMessageTemplate(
                        template.Title, template.Id, () => fnSelectTemplate?.Invoke(template), previewIconCommand);
                
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return MessageTemplateComposeItemViewModel.CreateMultiMessageTemplate(
                        template.Title, template.Id, () => fnSelectTemplate?.Invoke(template), previewIconCommand);
                
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                case MessageTemplate.MessageTemplateSource.ValviRel:
                    // In the browser, an unavailable template is still built as an ordinary Florey
                    // row with the flag set. A null state gives false, because the null from the
                    // lift falls back through ?? false.
                    if (!isSelector)
                    {
                        return MessageTemplateComposeItemViewModel.CreateFloreyMessageTemplate(template.Title, template.Id, 
                            () => fnSelectTemplate?.Invoke(template),
                            previewIconCommand, !template.FloreyAvailabilityState?.IsAvailable() ?? false);
                    }
                    
                    // In the list, a null state counts as unavailable, so that row is built
                    // disabled.
                    var available = template.FloreyAvailabilityState?.IsAvailable() ?? false;
                    return !available ? MessageTemplateComposeItemViewModel.CreateDisabledFloreyMessageTemplate(template.Title, template.Id, () =>
                            fnSelectTemplate?.Invoke(template), previewIconCommand) :
                        MessageTemplateComposeItemViewModel.CreateFloreyMessageTemplate(template.Title, template.Id, () => fnSelectTemplate?.Invoke(template),
                            previewIconCommand, false);

                // Any other source, including None, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(template.Source), template.Source, null);
            }
        }

        /// <summary>
        /// Florey templates appear under the organisation heading, while Valvirel, multi-message
        /// and leaflet templates share the valviRel heading.
        /// </summary>
        private static string _GetHeader(MessageTemplate messageTemplate)
        {
            switch (messageTemplate.Source)
            {
                case MessageTemplate.MessageTemplateSource.User:
                    return "Created by you";

                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    return "Created by your organisation";
                
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return "Created by valviRel";

                default:
                    throw new ArgumentOutOfRangeException(nameof(messageTemplate.Source),
                        messageTemplate.Source, null);
            }
        }
        
        /// <summary>
        /// These ranks fix the section order: yours first (1), then organisation (2), then valviRel
        /// (3). Sources that share a header must share a rank, or one header would appear twice.
        /// </summary>
        private static int _GetOrder(MessageTemplate.MessageTemplateSource source)
        {
            switch (source)
            {
                case MessageTemplate.MessageTemplateSource.None:
                    return 0;
                case MessageTemplate.MessageTemplateSource.User:
                    return 1;
                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    return 2;
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return 3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        private (ButtonBrushDrawingImageViewModel, ButtonBrushDrawingImageViewModel, ButtonBrushDrawingImageViewModel)
            _CreateFilterButtons()
        {
            // The tuple comes back in the order all, Floreys, Pathways, which matches how the
            // constructor unpacks it.
            var allButton =
                new ButtonBrushDrawingImageViewModel(new RelayCommand(() =>
                {
                    _SetSelectedFilter(FilterType.None, true);
                }), true, "All Templates", null);

            var floreysButton =
                new ButtonBrushDrawingImageViewModel(new RelayCommand(() =>
                {
                    _SetSelectedFilter(FilterType.Floreys, true);
                }), true, "Florey Questionnaires", Florey(BrushesHelper.GreyScale.Metal));

            var multiMessageButton =
                new ButtonBrushDrawingImageViewModel(new RelayCommand(() =>
                {
                    _SetSelectedFilter(FilterType.Pathways, true);
                }), true, "Pathways", Pathway(BrushesHelper.GreyScale.Metal));

            // All starts selected and has no icon. The other two start grey.
            _SetFilterButtonColours(allButton, true);
            _SetFilterButtonColours(floreysButton, false,  Florey);
            _SetFilterButtonColours(multiMessageButton, false, Pathway);

            return (allButton, floreysButton, multiMessageButton);
        }

        private static ImmutableArray<MessageTemplateComposeItemViewModel> _GenerateSectionTitle(string folder)
        {
            // A blank folder name adds no row, so that section or folder has no title or header
            // row.
            return !folder.IsNullEmptyOrWhiteSpace()
                ? ImmutableArray.Create(MessageTemplateComposeItemViewModel.CreateSectionTitle(folder))
                : ImmutableArray<MessageTemplateComposeItemViewModel>.Empty;
        }

        private static ImmutableArray<MessageTemplateComposeItemViewModel> _GenerateHeader(string folder)
        {
            return !folder.IsNullEmptyOrWhiteSpace()
                ? ImmutableArray.Create(MessageTemplateComposeItemViewModel.CreateHeader(folder))
                : ImmutableArray<MessageTemplateComposeItemViewModel>.Empty;
        }
        
        private void _SetSelectedFilter(FilterType filterType, bool trackChanged)
        {
            // Only user clicks pass true, so resets made on close are not tracked.
            if (trackChanged)
            {
                _templateTracker.TrackAppliedTemplateFilter(_GetOrigin(), filterType.GetAnalyticsName(), AnalyticPropertyValue.ProductOrigin.Chain);
            }
            _filterType = filterType;
            // Each button is recoloured from the new filter, so exactly one tab shows as selected.
            _SetFilterButtonColours(_allButton, filterType == FilterType.None);
            _SetFilterButtonColours(_pathwaysButton, filterType == FilterType.Pathways, Pathway);
            _SetFilterButtonColours(_floreysButton, filterType == FilterType.Floreys, Florey);
            // Rebuilds the list so the new filter takes effect.
            RefreshSearch();
        }
        
        private void _SetFilterButtonColours(ButtonBrushDrawingImageViewModel button, bool isSelected, Func<SolidColorBrush, DrawingImage> getIcon = null)
        {
            // A selected tab uses the blue foreground on a light blue background, and an
            // unselected one uses grey on cloud. A null getIcon, as for All, leaves the button
            // without an image.
            var color = isSelected ? BrushesHelper.Blue.Intensity100 : BrushesHelper.GreyScale.Metal;
            button.ImageSource = getIcon?.Invoke(color);
            button.Foreground = color;
            button.Background = isSelected
                ? BrushesHelper.Blue.Intensity10
                : BrushesHelper.GreyScale.Cloud;
        }

        private AnalyticPropertyValue.AppOrigin _GetOrigin()
        {
            // Analytics events are reported under the browser origin or the selector origin,
            // depending on the current mode.
            return _isBrowserOpen
                ? AnalyticPropertyValue.AppOrigin.MessageTabTemplateBrowserEnterTemplateSearch
                : AnalyticPropertyValue.AppOrigin.MessageTemplateSelector;
        }
        
        /// <summary>
        /// The AnalyticsName values are what GetAnalyticsName reports when a filter is applied.
        /// </summary>
        private enum FilterType
        {
            [AnalyticsName("All")]
            None,
            [AnalyticsName("Pathway")]
            Pathways,
            [AnalyticsName("Florey")]
            Floreys,
        }
    }
}
