using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// The pick-a-date dialog of a scheduled send: a day from today on and an hour of that day.
    /// Confirming hands the chosen time to the caller; cancelling hands on nothing.
    /// </summary>
    public class ScheduleDateSelectorViewModel : ViewModelBase, IScheduleDateSelectorViewModel
    {
        private readonly DateTime _today;
        private DateTime? _sendDate;

        public ScheduleDateSelectorViewModel(DateTime today, DateTime? sendDateTime, Action<DateTime?> fnConfirm)
        {
            _today = today.Date;
            _sendDate = sendDateTime;
            DisplayDateStart = _today;
            DisplayDateEnd = _today.AddYears(1);
            SendTimesList = Enumerable.Range(0, 24).Select(h => _FormatHour(_today.AddHours(h))).ToImmutableArray();
            ConfirmSchedule = new RelayCommand(() => fnConfirm(SendDate));
            CancelButton = new ButtonDrawingImageViewModel(new RelayCommand(() => { }), true, null,
                SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night), "Cancel");
        }

        public DateTime? SendDate
        {
            get => _sendDate;
            set
            {
                SetProperty(ref _sendDate, value);
                OnPropertyChangedExplicit(nameof(SendHourDisplayString));
                OnPropertyChangedExplicit(nameof(SendDateDisplayString));
            }
        }

        public DateTime DisplayDateStart { get; }
        public DateTime DisplayDateEnd { get; }
        public RelayCommand ConfirmSchedule { get; }
        public ButtonDrawingImageViewModel CancelButton { get; }
        public ImmutableArray<string> SendTimesList { get; }

        public string SendHourDisplayString => SendDate.HasValue ? _FormatHour(SendDate.Value) : string.Empty;

        public string SendDateDisplayString => !SendDate.HasValue ? string.Empty
            : SendDate.Value.Date == _today ? "Today"
            : SendDate.Value.Date == _today.AddDays(1) ? "Tomorrow"
            : SendDate.Value.ToString("ddd d MMM");

        private static string _FormatHour(DateTime time) => time.ToString("h:mmtt").ToLowerInvariant();
    }
}
