namespace valviRel.UI.MessagePatient;

using System;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared;

/// <summary>
/// The send-time menu of a message that can be scheduled: send now, or on the next working
/// morning, or (when the selector is shown) on a date picked in the schedule dialog. Picking an
/// entry hands its send time and schedule to the caller.
/// </summary>
public class FullScheduleDateDropdownMenu : IScheduleDateDropdownMenu
{
    public FullScheduleDateDropdownMenu(
        int scheduledMessageCount,
        SelectedSchedule? selectedSchedule,
        DateTime nextWorkMorning,
        IDialogService dialogService,
        Func<DateTime?> getSendTime,
        Action<DateTime?, SelectedSchedule> fnUpdateMessageSendTime,
        IDesktopSchedulerProvider schedulerProvider,
        Func<IObservable<MessagePatientState>> fnGetState,
        bool showScheduleSelector = true,
        int? dateRangeLimitInDays = null)
    {
        Now = new DropDownMenuItem
        {
            Id = Guid.NewGuid(),
            Description = "Now",
            OnSelectAction = new RelayCommand(() => fnUpdateMessageSendTime(null, SelectedSchedule.Now))
        };
        NextWorkingMorning = new DropDownMenuItem
        {
            Id = Guid.NewGuid(),
            Description = $"Next working morning ({nextWorkMorning:ddd d MMM HH:mm})",
            OnSelectAction = new RelayCommand(() => fnUpdateMessageSendTime(nextWorkMorning, SelectedSchedule.NextWorkingMorning))
        };

        Custom = !showScheduleSelector ? null : new DropDownMenuItem
        {
            Id = Guid.NewGuid(),
            Description = "Custom date and time",
            OnSelectAction = new RelayCommand(() => dialogService.CreateAndShowModalDialog("Schedule message",
                _ => new ScheduleDateSelectorViewModel(DateTime.Now, getSendTime(), dt => fnUpdateMessageSendTime(dt, SelectedSchedule.Custom))))
        };

        UpdateSelectedItem(selectedSchedule ?? SelectedSchedule.Now);
    }

    public DropDownMenuItem Now { get; }

    public DropDownMenuItem NextWorkingMorning { get; set; }

    public DropDownMenuItem Custom { get; }

    public void UpdateSelectedItem(SelectedSchedule selectedItem)
    {
        Now.IsSelected = selectedItem == SelectedSchedule.Now;
        if (NextWorkingMorning != null)
        {
            NextWorkingMorning.IsSelected = selectedItem == SelectedSchedule.NextWorkingMorning;
        }

        if (Custom != null)
        {
            Custom.IsSelected = selectedItem == SelectedSchedule.Custom;
        }
    }

    public void Dispose()
    {
    }
}
