/*
 * Implements the send bar with every enable and show flag true and fixed tooltip texts. The
 * schedule date view model is built once at construction for a one-day range, and
 * CreateScheduleDropdown ignores its arguments, so that schedule never changes.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Windows;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Commands;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Shared.Services.Patients;

namespace valviRel.UI.DesignerViewModels
{
    public class SendBarMockViewModel : ISendBarViewModel
    {
        /// <summary>
        /// Calls CreateMock on every read, so each binding read gets a new button view model.
        /// </summary>
        public PatientAdviceButtonViewModel SendMessage => PatientAdviceButtonViewModel.CreateMock();
        /// <summary>
        /// AddMessage, AddSelfBookLink and SendButton are never assigned and read as null.
        /// </summary>
        public RelayCommand AddMessage { get; }

        public RelayCommand AddSelfBookLink { get; }
        public bool EnableAddMessage => true;
        public bool EnableScheduleMessage => true;
        public string AddMessageTooltip => "Add message is disabled";

        public string DisabledAttachButtonTooltip => "Attachments are disabled";
        public string SendButtonTooltip => "Send button is disabled";

        public ISplitButtonViewModel SendButton { get; }
        /// <summary>
        /// Uses the current time as the second argument and one day later as the third, both taken
        /// when the mock is constructed.
        /// </summary>
        public ScheduleDateViewModel ScheduleDateViewModel { get; set; } = new ScheduleDateViewModel(
            new SimpleScheduleDateDropdownMenu(),
            DateTime.Now,
            DateTime.Now.AddDays(1),
            true);
        public IAttachFileControlButtonsViewModel AttachButton { get; set; } = new AttachFileControlButtonsMockViewModel();
        public bool ShowSendAndScheduleAllButton => true;
        public ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages { get; set; } = ImmutableArray<IScheduledMessageEditorViewModel>.Empty;
        public bool ShouldSaveToRecord { get; set; } = true;

        public bool SaveToRecordCheckBoxEnabled => true;

        public bool EnableSelfBook => true;

        public bool ShowSelfBookButton => true;
        /// <summary>
        /// Eight units of left margin, none on the other sides.
        /// </summary>
        public Thickness SelfBookButtonMargin => new Thickness(8, 0, 0, 0);
        public string SelfBookToolTip => "Self-Book not available for you in particular";

        public void CreateScheduleDropdown(
            SelectedSchedule selectedSchedule, DateTime nextWorkingMorning,
            Action<DateTime?, SelectedSchedule> fnUpdateSendTime, bool enableCustomSchedule = true,
            int? dateRangeLimitInDays = null)
        {
        }
    }
}
