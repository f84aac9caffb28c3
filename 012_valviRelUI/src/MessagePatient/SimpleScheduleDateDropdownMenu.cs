/*
 * Fallback dropdown menu that offers only a "Now" item and leaves NextWorkingMorning and Custom
 * null. Choosing that item only logs a warning. UpdateSelectedItem clears every item and then
 * marks the chosen one, skipping null items. For example, selecting Custom leaves nothing
 * selected. Dispose releases nothing.
 */
namespace valviRel.UI.MessagePatient;

using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Serilog;

public class SimpleScheduleDateDropdownMenu : IScheduleDateDropdownMenu
{
    public SimpleScheduleDateDropdownMenu()
    {
        Now = new DropDownMenuItem
        {
            Description = "Now",
            OnSelectAction = new RelayCommand(() =>
            {
                // The callback never changes the schedule; the call is only recorded through
                // Serilog's static logger.
                Log.Warning("ScheduleDateDropdownMenu Empty: Unexpected callback of action");
            })
        };
        NextWorkingMorning = null;
        Custom = null;

        // Starts with Now selected, so the single visible item is marked as the choice.
        UpdateSelectedItem(SelectedSchedule.Now);
    }
    
    public DropDownMenuItem Now { get; }

    /// <summary>
    /// Unlike Now and Custom, this item has a setter and can be replaced after construction.
    /// </summary>
    public DropDownMenuItem NextWorkingMorning { get; set; }

    public DropDownMenuItem Custom { get; }

    public void UpdateSelectedItem(SelectedSchedule selectedItem)
    {
        // Every item is cleared first, so at most one item stays selected; a value outside the
        // three cases leaves all items cleared.
        _SetIsSelected(Now, false);
        _SetIsSelected(NextWorkingMorning, false);
        _SetIsSelected(Custom, false);

        switch (selectedItem)
        {
            case SelectedSchedule.Now:
                _SetIsSelected(Now, true);
                break;
            case SelectedSchedule.NextWorkingMorning:
                _SetIsSelected(NextWorkingMorning, true);
                break;
            case SelectedSchedule.Custom:
                _SetIsSelected(Custom, true);
                break;
        }
    }

    private void _SetIsSelected(DropDownMenuItem item, bool isSelected)
    {
        // This null check is needed because NextWorkingMorning and Custom start as null.
        if (item != null)
        {
            item.IsSelected = isSelected;
        }
    }

    /// <summary>
    /// There is nothing to release, but the method lets ScheduleDateViewModel.Dispose dispose any
    /// menu in the same way.
    /// </summary>
    public void Dispose()
    {
    }
}
