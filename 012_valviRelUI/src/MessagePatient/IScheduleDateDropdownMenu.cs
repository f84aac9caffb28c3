/*
 * Schedule-date dropdown with Now, Custom and a settable NextWorkingMorning item.
 * UpdateSelectedItem takes a SelectedSchedule to set which item is selected. The menu is
 * disposable.
 */
using valviRel.UI.Shared;
using valviRel.ServiceLayer.Entities;
using System;


namespace valviRel.UI.MessagePatient
{
    public interface IScheduleDateDropdownMenu : IDisposable
    {
        DropDownMenuItem Now { get; }
        DropDownMenuItem NextWorkingMorning { get; set; }
        DropDownMenuItem Custom { get; }
        void UpdateSelectedItem(SelectedSchedule selectedItem);

    }
}
