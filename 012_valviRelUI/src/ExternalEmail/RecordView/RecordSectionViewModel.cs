using System;

namespace valviRel.UI.ExternalEmail.RecordView;

/// <summary>
/// One checkbox row in the record sections dialog. The row can be a single section or the "Select
/// All" row.
/// </summary>
public class RecordSectionViewModel : ViewModelBase
{
    private bool _isChecked;

    public RecordSectionViewModel(string text, bool isChecked, bool isSelectAll, Action<bool, bool> onClickCommand)
    {
        Text = text;
        _isChecked = isChecked;
        IsSelectAll = isSelectAll;
        // The lambda reads _isChecked when the command runs, not the value passed to the
        // constructor, so the callback gets the row's current state.
        OnClickCommand = new RelayCommand(() => onClickCommand(_isChecked, IsSelectAll));
    }
        
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }
        
    public RelayCommand OnClickCommand { get; }
    public string Text { get; }
    public bool IsSelectAll { get; }
}
