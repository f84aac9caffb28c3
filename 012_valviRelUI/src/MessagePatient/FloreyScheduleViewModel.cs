/*
 * Represents one numbered send-schedule row: it keeps an optional send date, formats it through a
 * caller-supplied function, and opens a modal date selector whose result replaces the date before
 * the caller's update action runs.
 */
using valviRel.UI.Shared.Dialogs;
using System;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public class FloreyScheduleViewModel : ViewModelBase
    {
        private readonly Func<DateTime?, string> _fnGetSendTimeDisplay;

        public FloreyScheduleViewModel(
            IDialogService dialogService,
            DateTime today,
            DateTime? sendDateTime,
            Func<DateTime?, string> fnGetSendTimeDisplay,
            Action fnUpdateSendTimes,
            int index,
            Action fnRemove)
        {
            // The index is zero-based, while the display is one-based; for example, index 0 shows
            // "1".
            DisplayIndex = (index + 1).ToString();
            SendDate = sendDateTime;
            _fnGetSendTimeDisplay = fnGetSendTimeDisplay;

            ScheduleButtonCommand = new RelayCommand(() =>
            {
                dialogService.CreateAndShowModalDialog<ScheduleDateSelectorViewModel>("Attaching ScheduleDateSelectorViewModel", _ => new ScheduleDateSelectorViewModel(
                    today,
                    SendDate,
                    dt =>
                    {
                        // The date is stored first so that fnUpdateSendTimes already sees the new
                        // SendDate and SendTime.
                        SendDate = dt;
                        fnUpdateSendTimes();
                    }
                ));
            });
            // The row at index 0 reports that it cannot be removed.
            CanRemove = index > 0;
            Remove = new RelayCommand(fnRemove);
        }

        public string DisplayIndex { get; }
        public bool CanRemove { get; }
        public ICommand Remove { get; }

        /// <summary>
        /// This value is recomputed on each read from the current SendDate.
        /// </summary>
        public string SendTime => _fnGetSendTimeDisplay(SendDate);
        public DateTime? SendDate { get; private set; }

        public ICommand ScheduleButtonCommand { get; }
    }
}
