/*
 * Adds an outcome label to the latest ticket through a caller-supplied save function and also
 * holds small enums for assignees, conversation actions and views. For the "Other" label it first
 * asks the user for free text, and a cancelled dialog stops the flow before anything is saved. A
 * failed save leaves a message in `_conversationLabelSaveError`, and analytics are recorded only
 * after a successful save.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Chain;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientThread.AssignTicket;
using valviRel.UI.Shared;
using valviRel.UI.Shared.LLM;
using TagIdentity = valviRel.UI.Shared.TagIdentity;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
    {
        public enum AssigneeType
        {
            Florey = 0,
            PatientResponse = 1,
        }

        /// <summary>
        /// Each member has an explicit value, so the numbers stay the same if members are
        /// reordered.
        /// </summary>
        public enum ConversationActionType
        {
            ReplyToPatient = 0,
            AddNote = 1,
            Assign = 2,
            Collapsed = 3,
        }

        private enum ViewType
        {
            TicketHistory = 0,
            MessagePatient = 1,
        }

        /// <summary>
        /// Returns null when the Other dialog is cancelled, false when `fnAddTicketLabel` reports
        /// failure, and true on success. `fnAddTicketLabel` receives the label code and the
        /// description.
        /// </summary>
        private async Task<bool?> TryAddTicketLabel(PatientThreadLabelViewModel item, IDialogService dialogService, Func<string, string, Task<bool>> fnAddTicketLabel)
        {
            var labelName = item.Name;
            // Finds the most recent TicketReOpened state change on the latest ticket, ordered by
            // CreatedAt; its conversation label is passed to analytics below.
            var latestStateChange = _latestTicket?.Items
                .OfType<PatientThreadStateChange>()
                .Where(x => x.Type == PatientThreadContentType.TicketEvent && x.Message.Event == PatientThreadContentStateChange.EventType.TicketReOpened)
                .OrderBy(x => x.CreatedAt)
                .LastOrDefault();
            var labelDescription = (string)null;
            // Cleared on each attempt so an earlier failure message does not stay after a retry or
            // a cancel.
            _conversationLabelSaveError = null;

            // For Other, we'll need to open a different modal
            if (labelName == "Other")
            {
                var otherLabelDescription = await dialogService!.CreateConversationOtherLabelMessageDialog(
                    "Enter outcome",
                    MessageDialogStyle.AffirmativeAndNegative,
                    ex => MessageDialogResult.Canceled,
                    new MetroDialogSettings()
                    {
                        DialogMessageFontSize = 12,
                        AffirmativeButtonText = "Save",
                        NegativeButtonText = "Cancel"
                    }
                );

                // Read before the result is checked. On cancel the text is thrown away because the
                // method returns.
                labelDescription = otherLabelDescription.otherText;

                // If they click cancel, we don't continue
                if (otherLabelDescription.result != MessageDialogResult.Affirmative)
                {
                    return null;
                }
            }

            // Labels other than "Other" leave `labelDescription` null, so they are saved with an
            // empty string.
            var added = await fnAddTicketLabel(item.Code, labelDescription ?? string.Empty);
            if (!added)
            {
                _conversationLabelSaveError = "Unable to save this outcome. Please try again later";
                return added;
            }

            // `latestStateChange` is null when there is no latest ticket or no reopen event, so
            // analytics then get a null conversation label.
            _TrackEditTicketLabelButtonClick(_latestTicket, labelName, labelDescription, latestStateChange?.Message.ConversationLabel);

            return added;
        }
    }
}
