/*
 * Holds the schedule-date state for sending a patient message: an optional send date, an enabled
 * flag, a tooltip and a dropdown menu supplied by the caller. The short send-time text is computed
 * from the send date against a "today" value fixed at construction. Selection changes go straight
 * to the menu, and disposing this view model disposes the menu.
 */
namespace valviRel.UI.MessagePatient;

using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using ReactiveUI;

public class ScheduleDateViewModel : ViewModelBase, IDisposable
{
    private readonly IScheduleDateDropdownMenu _menuItems;
    private readonly DateTime _today;
    private DateTime? _sendDateTime;
    private bool _isEnabled;

    public ScheduleDateViewModel(IScheduleDateDropdownMenu menuItems, DateTime today, DateTime? sendDateTime, bool isEnabled, string tooltip = null)
    {
        _today = today;
        _sendDateTime = sendDateTime;
        IsEnabled = isEnabled;
        _menuItems = menuItems;
        Tooltip = tooltip;
    }

    /// <summary>
    /// A new array is built on each read, always in the order Now, NextWorkingMorning, Custom;
    /// entries can be null, as SimpleScheduleDateDropdownMenu leaves two of them null.
    /// </summary>
    public ImmutableArray<DropDownMenuItem> DisplayMenuItems => ImmutableArray.Create(
        MenuItems.Now,
        MenuItems.NextWorkingMorning,
        MenuItems.Custom);

    public string SendTime => HumanFriendlyTimeSpan.GetShortSendTime(_sendDateTime, _today);

    public DateTime? SendDateTime
    {
        get => _sendDateTime;
        // SendTime has no backing field, so its change is raised here by hand whenever
        // SendDateTime is set.
        set => this.SetPropertyWithAction(ref _sendDateTime, value, _ => OnPropertyChangedExplicit(nameof(SendTime)));
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.SetProperty(ref _isEnabled, value);
    }

    public IScheduleDateDropdownMenu MenuItems => _menuItems;

    public string Tooltip { get; set; }

    public void UpdateSelectedItem(SelectedSchedule selectedItem)
    {
        _menuItems.UpdateSelectedItem(selectedItem);
    }

    public void Dispose()
    {
        _menuItems?.Dispose();
    }
}
