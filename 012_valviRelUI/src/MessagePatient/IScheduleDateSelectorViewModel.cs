/*
 * Schedule picker contract. It offers a nullable SendDate limited for display by DisplayDateStart
 * and DisplayDateEnd, a list of send times, date and hour display strings, and confirm and cancel
 * controls.
 */
using valviRel.UI.Shared;
using System;
using System.Collections.Immutable;

namespace valviRel.UI.MessagePatient
{

    public interface IScheduleDateSelectorViewModel
    {
        DateTime? SendDate { get; set; }
        DateTime DisplayDateStart { get; }
        DateTime DisplayDateEnd { get; }
        RelayCommand ConfirmSchedule { get; }
        ButtonDrawingImageViewModel CancelButton { get; }
        ImmutableArray<string> SendTimesList { get; }
        string SendHourDisplayString { get; }
        string SendDateDisplayString { get; }
    }

}
