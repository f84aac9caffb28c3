/*
 * Implements the schedule date selector with fixed display strings and a send date taken once at
 * construction.
 */
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using valviRel.UI.MessagePatient;
using valviRel.UI.Shared;
using Dates = valviRel.Desktop.Shared.Extensions.Dates;

using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ScheduleDateSelectorMockViewModel : IScheduleDateSelectorViewModel
    {
        public DateTime? SendDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Computed on each read, so the calendar range is 100 days either side of the current time
        /// at that read, 200 days in total.
        /// </summary>
        public DateTime DisplayDateStart => DateTime.Now.AddDays(-100);
        public DateTime DisplayDateEnd => DateTime.Now.AddDays(100);

     
        /// <summary>
        /// Each read creates a new command that does nothing; the cancel button below is likewise
        /// rebuilt per read with no command.
        /// </summary>
        public RelayCommand ConfirmSchedule => new RelayCommand(() => { });

        public ButtonDrawingImageViewModel CancelButton => new ButtonDrawingImageViewModel(
            command: null,
            enabled: true,
            image: null,
            svgIcon: SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night),
            toolTipText: "Cancel",
            alignLeft: true
        );

        public ImmutableArray<string> SendTimesList => ImmutableArray.Create("8:00am", "4:00pm");

        public string SendHourDisplayString => "8:00am";

        public string SendDateDisplayString => "Today";        
    }
}
