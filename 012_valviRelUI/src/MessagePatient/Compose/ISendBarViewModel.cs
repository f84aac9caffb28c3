/*
 * Declares the state a send bar view binds to: the split send button, the add-message and
 * self-book commands, the scheduling dropdown, the attach button and the save-to-record choice,
 * with their enable flags and tooltips. Only ScheduledMessages and ShouldSaveToRecord have
 * setters; every other property is read-only.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.FlexButtons;
using valviRel.UI.MessagePatient.Compose.ScheduleDate;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using System;
using System.Windows;

namespace valviRel.UI.MessagePatient.Compose
{
    public interface ISendBarViewModel
    {
        PatientAdviceButtonViewModel SendMessage { get; }

        RelayCommand AddMessage { get; }

        RelayCommand AddSelfBookLink { get; }

        ScheduleDateViewModel ScheduleDateViewModel { get; }

        IAttachFileControlButtonsViewModel AttachButton { get; }

        bool EnableAddMessage { get; }

        bool EnableScheduleMessage { get; }

        System.Collections.Immutable.ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages { get; set; }

        bool ShowSendAndScheduleAllButton { get; }

        ISplitButtonViewModel SendButton { get; }

        string DisabledAttachButtonTooltip { get; }

        string SendButtonTooltip { get; }

        bool SaveToRecordCheckBoxEnabled { get; }

        bool ShouldSaveToRecord { get; set; }

        bool EnableSelfBook { get; }

        bool ShowSelfBookButton { get; }

        Thickness SelfBookButtonMargin { get; }

        string SelfBookToolTip { get; }

        /// <summary>
        /// The two trailing parameters are optional: enableCustomSchedule defaults to true and
        /// dateRangeLimitInDays to null. fnUpdateSendTime is called with a nullable DateTime
        /// together with a SelectedSchedule.
        /// </summary>
        void CreateScheduleDropdown(SelectedSchedule selectedSchedule, DateTime nextWorkingMorning, Action<DateTime?, SelectedSchedule> fnUpdateSendTime, bool enableCustomSchedule = true, int? dateRangeLimitInDays = null);
    }
}
