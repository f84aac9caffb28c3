/*
 * Implements the search view model and the two autocomplete text box interfaces with fixed values.
 * The popup is open at a set size and shows seven reason-for-calling items. Every command and
 * method is a no-op, so only the settable properties change, and setting them raises no change
 * events.
 */
using valviRel.UI.SyneNor;
using valviRel.UI.Shared;
using valviRel.UI.Toolbar;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Input;

namespace valviRel.UI.DesignerViewModels
{
  public class SyneNorMockViewModel : ISyneNorViewModel<ReasonListItem>, IAutoCompleteTextBoxViewModel<ReasonListItem>, IAutoCompleteTextBoxViewModel, INotifyPropertyChanged
  {
    /// <summary>
    /// Starts with an empty handler, so raising the event never finds a null delegate.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

    public string Watermark { get; } = "Ask me anything...";

    public string Text { get; set; }

    public FocusManager FocusManager { get; } = new FocusManager();

    /// <summary>
    /// Starts open, so the dropdown is visible.
    /// </summary>
    public bool IsPopupOpen { get; set; } = true;

    /// <summary>
    /// Width starts at the minimum of 650, and height is capped at 350.
    /// </summary>
    public double PopupWidth { get; set; } = 650;

    public double PopupMaxHeight { get; } = 350;

    public double PopupMinWidth { get; } = 650;

    /// <summary>
    /// All four commands wrap empty lambdas, so executing them changes nothing.
    /// </summary>
    public RelayCommand EnterCommand { get; } = new RelayCommand(() => { });

    public RelayCommand DeleteCommand { get; } = new RelayCommand(() => { });

    public RelayCommand MoveUpCommand { get; } = new RelayCommand(() => { });

    public RelayCommand MoveDownCommand { get; } = new RelayCommand(() => { });
    public bool ClosePopupOnEnter { get; } = true;

    public void TriggerTextChange() { }

    public void RefreshSearch() { }

    public void ClosePopup() { }

    /// <summary>
    /// Always reports that nothing was deleted.
    /// </summary>
    public bool DeleteItem() => false;

    public void OnSearchBoxMouseDown() { }

    public void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys) { }

    public void OnItemMouseDown(string description) { }

    /// <summary>
    /// Both lists hold the same seven descriptions in the same order, built by separate helper
    /// calls.
    /// </summary>
    public ImmutableArray<ReasonListItem> PossibleItems { get; } = ImmutableArray.Create(_ReasonItem("Accident and Emergency"), _ReasonItem("Antenatal Clinic"), _ReasonItem("Asthma Clinic"), _ReasonItem("Audiology - The Hearing Centre"), _ReasonItem("Blood tests"), _ReasonItem("Cardiology"), _ReasonItem("Specsavers"));

    public ImmutableArray<ReasonListItem> FixedItems { get; } = ImmutableArray.Create(_ReasonItem("Accident and Emergency"), _ReasonItem("Antenatal Clinic"), _ReasonItem("Asthma Clinic"), _ReasonItem("Audiology - The Hearing Centre"), _ReasonItem("Blood tests"), _ReasonItem("Cardiology"), _ReasonItem("Specsavers"));

    public ReasonListItem SelectedItem { get; set; }

    public void OpenPopupAndSetText(string text) { }

    public bool DisplayNoResultsPage { get; }

    public bool ShowClear { get; }

    /// <summary>
    /// The explicit cast makes the property hold the card mock through the ICardViewModel type.
    /// </summary>
    public ICardViewModel CardViewModel { get; } = (ICardViewModel) new CardMockViewModel();

    public bool DisplayItems { get; } = true;

    /// <summary>
    /// Fixed text, not derived from the length of either list.
    /// </summary>
    public string DropdownResults { get; } = "39 results";

    /// <summary>
    /// AddItemCommand, SelectedItem and Text start as null, and DisplayNoResultsPage and ShowClear
    /// read false.
    /// </summary>
    public ICommand AddItemCommand { get; }

    /// <summary>
    /// Every item is of type ReasonForCalling and passes null as its third argument.
    /// </summary>
    private static ReasonListItem _ReasonItem(string description) => new ReasonListItem(ReasonListItemType.ReasonForCalling, description, null);
  }
}
