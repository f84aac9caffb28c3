/*
 * Implements ISyneNorViewModel2 together with both autocomplete text box interfaces, holding
 * canned search state. The popup is open, and two item lists are prepared. All behaviour methods
 * are empty or return false, so only the setters Text, IsPopupOpen, PopupWidth and SelectedItem
 * can change state, and they raise no notifications.
 */
using valviRel.UI.SyneNor;
using valviRel.UI.Shared;
using valviRel.UI.Toolbar;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Input;

namespace valviRel.UI.DesignerViewModels
{
  /// <summary>
  /// Designer data for the second version of the search view model. Its members and values match
  /// SyneNorMockViewModel.
  /// </summary>
  public class SyneNorMockViewModel2 : ISyneNorViewModel2<ReasonListItem>, IAutoCompleteTextBoxViewModel<ReasonListItem>, IAutoCompleteTextBoxViewModel, INotifyPropertyChanged
  {
    /// <summary>
    /// The empty default handler means code can raise PropertyChanged without checking for null,
    /// though nothing here raises it.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

    public string Watermark { get; } = "Ask me anything...";

    public string Text { get; set; }

    public FocusManager FocusManager { get; } = new FocusManager();

    /// <summary>
    /// True from the start, so the popup is already showing.
    /// </summary>
    public bool IsPopupOpen { get; set; } = true;

    /// <summary>
    /// Width equals the minimum width, and only height has a separate cap.
    /// </summary>
    public double PopupWidth { get; set; } = 650;

    public double PopupMaxHeight { get; } = 350;

    public double PopupMinWidth { get; } = 650;

    /// <summary>
    /// All four RelayCommands run empty lambdas.
    /// </summary>
    public RelayCommand EnterCommand { get; } = new RelayCommand(() => { });

    public RelayCommand DeleteCommand { get; } = new RelayCommand(() => { });

    public RelayCommand MoveUpCommand { get; } = new RelayCommand(() => { });

    public RelayCommand MoveDownCommand { get; } = new RelayCommand(() => { });
    public bool ClosePopupOnEnter { get; } = true;

    /// <summary>
    /// TriggerTextChange, RefreshSearch and ClosePopup do nothing, so IsPopupOpen stays true unless
    /// set directly.
    /// </summary>
    public void TriggerTextChange() { }

    public void RefreshSearch() { }

    public void ClosePopup() { }

    /// <summary>
    /// Always false, so no item is ever removed from the lists.
    /// </summary>
    public bool DeleteItem() => false;

    public void OnSearchBoxMouseDown() { }

    public void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys) { }

    public void OnItemMouseDown(string description) { }

    /// <summary>
    /// This list is the same as FixedItems and the same as the one in SyneNorMockViewModel.
    /// </summary>
    public ImmutableArray<ReasonListItem> PossibleItems { get; } = ImmutableArray.Create(_ReasonItem("Accident and Emergency"), _ReasonItem("Antenatal Clinic"), _ReasonItem("Asthma Clinic"), _ReasonItem("Audiology - The Hearing Centre"), _ReasonItem("Blood tests"), _ReasonItem("Cardiology"), _ReasonItem("Specsavers"));

    /// <summary>
    /// Built by its own helper calls, so its items are separate objects from those in
    /// PossibleItems.
    /// </summary>
    public ImmutableArray<ReasonListItem> FixedItems { get; } = ImmutableArray.Create(_ReasonItem("Accident and Emergency"), _ReasonItem("Antenatal Clinic"), _ReasonItem("Asthma Clinic"), _ReasonItem("Audiology - The Hearing Centre"), _ReasonItem("Blood tests"), _ReasonItem("Cardiology"), _ReasonItem("Specsavers"));

    public ReasonListItem SelectedItem { get; set; }

    public void OpenPopupAndSetText(string text) { }

    public bool DisplayNoResultsPage { get; }

    public bool ShowClear { get; }

    /// <summary>
    /// Cast to ICardViewModel so the property holds the card mock through that interface type.
    /// </summary>
    public ICardViewModel CardViewModel { get; } = (ICardViewModel) new CardMockViewModel();

    public bool DisplayItems { get; } = true;

    /// <summary>
    /// A fixed label that is not computed from the seven items.
    /// </summary>
    public string DropdownResults { get; } = "39 results";

    public ICommand AddItemCommand { get; }

    /// <summary>
    /// Wraps a description as a ReasonForCalling item with null as the third constructor argument.
    /// </summary>
    private static ReasonListItem _ReasonItem(string description) => new ReasonListItem(ReasonListItemType.ReasonForCalling, description, null);
  }
}
