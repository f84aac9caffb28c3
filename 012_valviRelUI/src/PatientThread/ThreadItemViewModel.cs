/*
 * Turns each kind of patient-thread entry into one bindable view model for the WPF thread view.
 * The entries are staff notes, outgoing SMS, email and NHS App messages, delivery-failure and
 * video-consultation notes, questionnaire replies, patient-initiated requests, generic notes,
 * state changes, conversation outcome labels, and date or new-message dividers. Each public static
 * factory, directly or through a private helper, collects display text, read receipts,
 * attachments, delivery status and write-to-record callbacks. It passes them positionally to the
 * single private constructor, which derives button visibility, status text, brushes and commands.
 * Private helpers turn the underlying content into ISection lists that TaggingViewModel renders
 * read-only. Computed properties derive margins, borders and icon flags from Type and the
 * video-consultation flag, and after construction only IncludeAttachmentsChecked and a few
 * observable flags change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.UI.Shared;
using valviRel.UI.ValueConverters;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Interop;
using valviRel.ServiceLayer.Interfaces;
using Serilog;

namespace valviRel.UI.PatientThread;

public partial class ThreadItemViewModel : ViewModelBase
{
    private readonly ImmutableArray<PatientThreadContentMessage.MessageDeliveryStatus> _thinPaddingDeliveryStatuses = 
        ImmutableArray.Create(PatientThreadContentMessage.MessageDeliveryStatus.Delivered,
        PatientThreadContentMessage.MessageDeliveryStatus.Unknown,
        PatientThreadContentMessage.MessageDeliveryStatus.Cancelled,
        PatientThreadContentMessage.MessageDeliveryStatus.Failed);
    private readonly ImmutableArray<PatientThreadContentMessage.MessageDeliveryStatus> _redIconBrushes = ImmutableArray.Create(PatientThreadContentMessage.MessageDeliveryStatus.Cancelled, PatientThreadContentMessage.MessageDeliveryStatus.Failed);
    /// <summary>
    /// Takes 35 positional arguments, so every factory must keep the exact order. Many neighbours
    /// share a type: several bools, several nullable strings and several
    /// Func&lt;Task&lt;bool&gt;&gt; delegates. The compiler will not notice if two of them are
    /// swapped. The constructor only stores values and derives display state. The callbacks it
    /// receives run later, when the commands execute.
    /// </summary>
    private ThreadItemViewModel(
        string threadItemKey,
        ThreadItemType type,
        string sender,
        string? initials,
        string timeDisplay,
        TaggingViewModel? noteModel,
        IPatientThreadActionableNote? sourceNote,
        ReadReceiptsViewModel? readReceipts,
        bool showNoteInGroup,
        TaggingViewModel? patientMessageInnerMessage,
        (string, PatientThreadContentMessage.MessageDeliveryStatus, Brush)? patientMessageDeliveryStatus,
        bool showNewMessageLine,
        string? dateDisplay,
        bool showDateLine,
        bool canWriteToRecord,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        PatientThreadUser? lastWrittenBy,
        DateTimeOffset? lastWrittenAt,
        bool showVideoButtons,
        string? videoLink,
        ImmutableArray<FloreyAttachmentViewModel> patientAttachments,
        bool allowCreateAttachments,
        TaggingViewModel? stateChangeModel,
        bool isPatientMessageWithVideoConsultation,
        string? patientMessageSubject,
        Func<Task<bool>>? fnOpenScheduledMessages,
        string? contactAddress,
        string? messageFailedTime,
        string? genericNoteTheme,
        Func<Task<bool>>? fnShowWarningMessage,
        Func<PatientThreadLabelViewModel, Task<bool?>>? fnEditTicketLabel,
        ImmutableArray<PatientThreadLabelViewModel>? conversationLabels,
        bool showButtonsOnLabel,
        string? conversationLabelFailedMessage)
    {
        ThreadItemKey = threadItemKey;
        Type = type;
        Sender = sender;
        Initials = initials;
        TimeDisplay = timeDisplay;
        IsPatientMessageWithVideoConsultation = isPatientMessageWithVideoConsultation;
        NoteModel = noteModel;
        SourceNote = sourceNote;
        ReadReceipts = readReceipts;
        ShowNoteInGroup = showNoteInGroup;
        PatientAttachments = patientAttachments;
        ShowVideoButtons = showVideoButtons;
        // Both video commands capture videoLink at construction, so the link is fixed for the
        // item's lifetime; a null link is passed straight to the open and copy helpers.
        JoinVideoCommand = new RelayCommand(() => _OpenVideoLink(videoLink));
        CopyVideoLinkToClipboardCommand = new AsyncRelayCommand(() => _CopyVideoLink(videoLink));
        // The scheduled-messages delegate is only invoked when the command runs. Divider and
        // staff-note factories pass null here, and several others pass a delegate that simply
        // returns true.
        OpenScheduledMessagesLink = new AsyncRelayCommand(async () => await fnOpenScheduledMessages());

        // The write state is mapped once into status text, brush, icon and the initial saving
        // flag. The saving flag is assigned to the backing field directly, not through
        // IsSavingToRecord, so no change notification is raised during construction.
        var writeToRecordMapping = _GetWriteToRecordMapping(writeToRecordState, lastWrittenBy, lastWrittenAt);
        WriteToRecordStatus = writeToRecordMapping.StatusText;
        WriteToRecordStatusForeground = writeToRecordMapping.StatusBrush;
        WriteToRecordStatusIcon = writeToRecordMapping.IconKind;
        _isSavingToRecord = writeToRecordMapping.IsSavingToRecord;
        // For conversation labels the second argument is showButtonsOnLabel, which the label
        // factory sets only for the latest label. Earlier labels therefore get neither a save
        // button nor the cannot-save warning; every other type ignores the flag.
        var canItemTypeBeWrittenToRecord = _CanItemTypeBeWrittenToRecord(type, showButtonsOnLabel);
        // The save button and the cannot-save warning are mutually exclusive. Both need a writable
        // type and a mapping that still offers saving, which is every state except Success, and
        // canWriteToRecord then picks one. Example: a MessageToPatient in Failure state with
        // canWriteToRecord false shows the warning and hides the button. The same item in Success
        // state shows neither.
        ShowWriteToRecordButton = (canItemTypeBeWrittenToRecord && writeToRecordMapping.ShowWriteToRecordButton) && canWriteToRecord;
        ShowCannotWriteToRecordWarning = canItemTypeBeWrittenToRecord && writeToRecordMapping.ShowWriteToRecordButton && !canWriteToRecord;
        // Attachments are included by default; the view can untick this through the public setter
        // before the save command runs.
        IncludeAttachmentsChecked = true;
        // Offering attachment creation needs both the caller's permission and at least one
        // attachment that reports itself present. A response whose attachments are all absent or
        // deleted hides the option even when permission is given.
        AllowCreateAttachments = PatientAttachments.Any(x => x.IsAttachmentPresent) && allowCreateAttachments;
        // Runs three steps in order: return if a save is already under way, ask the confirmation
        // delegate, then mark saving and invoke the write callback. Every factory supplies a
        // confirmation delegate. Only matched patient-initiated items get one that can show a
        // dialog; all others return true at once.
        WriteToRecordCommand = new AsyncRelayCommand(async () =>
        {
            if(IsSavingToRecord)
                return;
            var canWriteToRecord = await fnShowWarningMessage();
            if (!canWriteToRecord)
                return;
            // The flag is raised before the write is awaited, so a second click during the write
            // hits the guard above and returns. Nothing in this class lowers it afterwards;
            // otherwise its value comes only from the write state the item was built with.
            IsSavingToRecord = true;
            // Attachments are requested only when creation is allowed and the box is ticked; when
            // AllowCreateAttachments is false the checkbox value is ignored.
            await fnWriteToRecord(AllowCreateAttachments && IncludeAttachmentsChecked);
        });
        PatientMessageInnerMessage = patientMessageInnerMessage;
        // The delivery tuple is unpacked into caption, status and foreground. Items without one,
        // such as notes, labels and dividers, get Unknown as their status. That keeps the status
        // icon hidden and the scheduled-messages link off.
        PatientMessageDeliveryStatusMessage = patientMessageDeliveryStatus?.Item1;
        PatientMessageDeliveryStatus = patientMessageDeliveryStatus?.Item2 ?? PatientThreadContentMessage.MessageDeliveryStatus.Unknown;
        PatientMessageDeliveryStatusForeground = patientMessageDeliveryStatus?.Item3;
        PatientMessageSubject = patientMessageSubject;
        ContactAddress = contactAddress;
        ShowNewMessageLine = showNewMessageLine;
        DateDisplay = dateDisplay;
        ShowDateLine = showDateLine;
        StateChangeModel = stateChangeModel;
        MessageFailedTime = messageFailedTime;
        NoteTheme = genericNoteTheme;
        // A null label list becomes empty. ConversationLabelMenuItems then never sees null and
        // never calls the null EditTicketLabel on non-label items.
        ConversationLabels = conversationLabels ?? ImmutableArray<PatientThreadLabelViewModel>.Empty;
        EditTicketLabel = fnEditTicketLabel;
        ShowButtonsOnLabel = showButtonsOnLabel;
        ShowConversationLabelErrorMessage = conversationLabelFailedMessage;
    }

    /// <summary>
    /// Builds a date divider. The date line is hidden for the first item and whenever the
    /// new-message line is shown instead, though the date text is still formatted. Example:
    /// isFirstItem false and showNewMessageLine false give showDateLine true; if either flag is
    /// true, showDateLine is false.
    /// </summary>
    public static ThreadItemViewModel CreateInformationDateLine(DateTime date, bool showNewMessageLine, bool isFirstItem)
    {
        var showDateLine = !isFirstItem && !showNewMessageLine;
        return _CreateInformation(DateTimeHelpers.ToInformationDisplayDate(date), showNewMessageLine, showDateLine);
    }

    /// <summary>
    /// A new-message divider with no date text and no date line.
    /// </summary>
    public static ThreadItemViewModel CreateNewMessageLine() =>
        _CreateInformation(null, true, false);

    /// <summary>
    /// Shared builder for divider items. Every content, video and attachment argument is empty or
    /// false, the write state is None, and the write callback does nothing, so dividers never offer
    /// saving.
    /// </summary>
    private static ThreadItemViewModel _CreateInformation(string? dateDisplay, bool showNewMessageLine, bool showDateLine)
    {
        return new(
            null,
            ThreadItemType.Information,
            null,
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            showNewMessageLine,
            dateDisplay,
            showDateLine,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            false,
            null,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            false,
            null, 
            null, 
            null, 
            null,
            null,
            () => Task.FromResult(true), 
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Builds a staff note. Sender name and initials come from the message sender, and a null
    /// sender leaves both null. showNoteInGroup hides the sender and initials and removes the top
    /// margin, for a note that follows another in the same group.
    /// </summary>
    public static ThreadItemViewModel CreateNote(PatientThreadNote note, bool showNoteInGroup)
    {
        var sender = note.Message.Sender;
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteModel = TaggingViewModel.CreateReadonly(PatientThreadSectionHelpers.GetSections(note));
        // Unlike the other factories, this one passes the note's sender into the read-receipts
        // model.
        var readReceipts = _CreateReadReceiptsModel(sender, note.Message.NoteUserStates);
        var mapUserResult = _MapUser(sender);
        return new(
            note.UniqueId,
            ThreadItemType.Note,
            mapUserResult?.Item1,
            mapUserResult?.Item2,
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            showNoteInGroup,
            null,
            null,
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            false,
            null,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            false,
            null,
            null,
            null, 
            null,
            null,
            () => Task.FromResult(true),
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Builds an outgoing SMS item that can itself be saved to the record through fnWriteToRecord.
    /// Video buttons appear only when a clinician video URL is supplied. hasLinkedVideoNote marks
    /// the item as the upper half of a message plus video-note pair, which changes its borders and
    /// margins.
    /// </summary>
    public static ThreadItemViewModel CreateSms(
        PatientThreadSMS sms,
        bool hasLinkedVideoNote,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        Func<Task<bool>> fnOpenScheduledMessages,
        string? clinicianVideoUrl,
        bool canWriteToRecord)
    {
        var smsMessage = sms.Message;
        var mapUserResult = _MapUser(smsMessage.SentBy);
        // As in the NHS App factory, a linked video note leaves the time empty.
        var timeDisplay = hasLinkedVideoNote ? string.Empty : DateTimeHelpers.ToTimeDisplay(sms.CreatedAt);

        // A null body gives no inner message model at all rather than an empty one; a present body
        // becomes one unstyled text section.
        var innerMessage = smsMessage.MessageBody is not null 
            ? TaggingViewModel.CreateReadonly(new TextSection(smsMessage.MessageBody, TextSection.StyleFlags.None)) 
            : null;

        // Caption, raw status and colour are derived from the same message, so the three cannot
        // disagree; the constructor unpacks the tuple.
        var messageDeliveryStatusMessage = (
            message: _MapDeliveryStatus(
                smsMessage.DeliveryStatus,
                smsMessage.DeliveryStatusUpdatedAt,
                smsMessage.DeliveryScheduledFor),
            status: smsMessage.DeliveryStatus,
            foreground: _MapDeliveryStatusToColour(smsMessage.DeliveryStatus));
        
        // The fixed subject labels the channel. The contact address is the mobile number, which
        // ShowContactAddress hides while the message is still scheduled.
        return new(
            sms.UniqueId,
            ThreadItemType.MessageToPatient,
            mapUserResult?.Item1,
            mapUserResult?.Item2,
            timeDisplay,
            null,
            null,
            null,
            false,
            innerMessage,
            messageDeliveryStatusMessage,
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            null,
            null,
            clinicianVideoUrl is not null,
            clinicianVideoUrl,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            hasLinkedVideoNote,
            "SMS to patient:",
            fnOpenScheduledMessages,
            smsMessage.MobileNumber,
            null,
            null,
            () => Task.FromResult(true), 
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Builds the note linked to an SMS: either a video consultation note, shown grouped under the
    /// message with join and copy buttons, or a failure receipt. Returns null when the linked SMS
    /// exists and the note asks to be hidden, so callers must skip null results.
    /// </summary>
    public static ThreadItemViewModel? CreateSmsNoteLink(
        PatientThreadMessageNoteLink note,
        PatientThreadSMS? linkedSms,
        Func<Task<bool>> fnOpenScheduledMessages)
    {
        // Failure and fallback-failure links produce sections. Video consultation links and any
        // other type yield an empty list, which leaves noteModel null, so the item shows no text
        // body.
        var sections = _GetSections(note, linkedSms, null, null);
        // The failure time is computed for every link type; when no SMS is linked, the date helper
        // receives null.
        var failedMessage = _GetMessageFailedTime(linkedSms?.Message);
        var noteModel = sections.Any() ? TaggingViewModel.CreateReadonly(sections) : null;
        // Note links pass no sender to the read-receipts model.
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);

        // Here the video consult link type is what marks a note as a video consultation note. Every other
        // link type is shown as a failed delivery receipt.
        var isVideoConsultationMessage = note.LinkType == PatientThreadMessageNoteLink.MessageLinkType.VideoConsult;
        // The hide check applies only when the linked SMS was found; a video note whose SMS is
        // missing is still shown.
        if (linkedSms is not null &&
            isVideoConsultationMessage && 
            note.ShouldHideVideoConsultationNote()) return null;
        
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteType = isVideoConsultationMessage ? ThreadItemType.Note : ThreadItemType.FailedDeliveryReceipt;
        // Note links are credited to the fixed product name with no initials. A video consultation
        // note sets the grouped flag, the video-button flag and the video-consultation flag from
        // the same value, so the layout joins it to the message above.
        return new(
            note.UniqueId,
            noteType,
            _valviRel,
            null,
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            isVideoConsultationMessage,
            null,
            null,
            false,
            null, 
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            isVideoConsultationMessage,
            note.ClinicianUrl?.ToString(),
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            isVideoConsultationMessage,
            null,
            fnOpenScheduledMessages,
            linkedSms?.Message.MobileNumber, 
            failedMessage,
            null, 
            () => Task.FromResult(true), 
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Same shape as the SMS factory, but with the email address as contact and an email subject
    /// label.
    /// </summary>
    public static ThreadItemViewModel CreatePatientEmail(
        PatientThreadEmail email,
        bool hasLinkedVideoNote,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        Func<Task<bool>> fnOpenScheduledMessages,
        string? clinicianVideoUrl,
        bool canWriteToRecord)
    {
        var message = email.Message;
        var mapUserResult = _MapUser(message.SentBy);
        var timeDisplay = hasLinkedVideoNote ? string.Empty : DateTimeHelpers.ToTimeDisplay(email.CreatedAt);

        var innerMessage = message.MessageBody is not null
            ? TaggingViewModel.CreateReadonly(new TextSection(message.MessageBody, TextSection.StyleFlags.None))
            : null;

        var messageDeliveryStatusMessage = (
            message: _MapDeliveryStatus(message.DeliveryStatus, message.DeliveryStatusUpdatedAt, message.DeliveryScheduledFor),
            status: message.DeliveryStatus,
            foreground: _MapDeliveryStatusToColour(message.DeliveryStatus));

        return new(
            email.UniqueId,
            ThreadItemType.MessageToPatient,
            mapUserResult?.Item1,
            mapUserResult?.Item2,
            timeDisplay,
            null,
            null,
            null,
            false,
            innerMessage,
            messageDeliveryStatusMessage,
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            null,
            null,
            clinicianVideoUrl is not null,
            clinicianVideoUrl,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            hasLinkedVideoNote,
            "Email to patient:",
            fnOpenScheduledMessages,
            message.EmailAddress,
            null, 
            null, 
            () => Task.FromResult(true), 
            null, 
            null,
            false,
            null);
    }

    /// <summary>
    /// Email counterpart of the SMS note-link factory. It uses the linked email's address as
    /// contact and has the same null return for hidden video notes.
    /// </summary>
    public static ThreadItemViewModel? CreatePatientEmailNoteLink(
        PatientThreadMessageNoteLink note,
        PatientThreadEmail? linkedEmail,
        Func<Task<bool>> fnOpenScheduledMessages)
    {
        var sections = _GetSections(note, null, linkedEmail, null);
        var failedMessage = _GetMessageFailedTime(linkedEmail?.Message);
        var noteModel = sections.Any() ? TaggingViewModel.CreateReadonly(sections) : null;
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);

        var isVideoConsultationMessage = note.LinkType == PatientThreadMessageNoteLink.MessageLinkType.VideoConsult;
        if (linkedEmail is not null &&
            isVideoConsultationMessage &&
            note.ShouldHideVideoConsultationNote()) return null;

        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteType = isVideoConsultationMessage ? ThreadItemType.Note : ThreadItemType.FailedDeliveryReceipt;

        return new(
            note.UniqueId,
            noteType,
            _valviRel,
            null,
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            isVideoConsultationMessage,
            null,
            null,
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            isVideoConsultationMessage,
            note.ClinicianUrl?.ToString(),
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            isVideoConsultationMessage,
            null,
            fnOpenScheduledMessages,
            linkedEmail?.Message.EmailAddress,
            failedMessage,
            null, 
            () => Task.FromResult(true), 
            null, 
            null, 
            false,
            null);
    }
    
    /// <summary>
    /// Same shape as the SMS factory, except that the contact shown is the fixed text "NHS App"
    /// instead of a per-patient address.
    /// </summary>
    public static ThreadItemViewModel CreateNhsAppMessage(
        PatientThreadNhsAppMessage nhsAppMessage,
        bool hasLinkedVideoNote,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        Func<Task<bool>> fnOpenScheduledMessages,
        string? clinicianVideoUrl,
        bool canWriteToRecord)
    {
        var message = nhsAppMessage.Message;
        var mapUserResult = _MapUser(message.SentBy);
        var timeDisplay = hasLinkedVideoNote ? string.Empty 
            : DateTimeHelpers.ToTimeDisplay(nhsAppMessage.CreatedAt);//Don't show time display if there is a linked video note. We will show the join button as the time display instead.

        var innerMessage = message.MessageBody is not null
            ? TaggingViewModel.CreateReadonly(new TextSection(message.MessageBody, TextSection.StyleFlags.None))
            : null;

        var messageDeliveryStatusMessage = (
            message: _MapDeliveryStatus(message.DeliveryStatus, message.DeliveryStatusUpdatedAt, message.DeliveryScheduledFor),
            status: message.DeliveryStatus,
            foreground: _MapDeliveryStatusToColour(message.DeliveryStatus));

        return new(
            nhsAppMessage.UniqueId,
            ThreadItemType.MessageToPatient,
            mapUserResult?.Item1,
            mapUserResult?.Item2,
            timeDisplay,
            null,
            null,
            null,
            false,
            innerMessage,
            messageDeliveryStatusMessage,
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            null,
            null,
            clinicianVideoUrl is not null,
            clinicianVideoUrl,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            hasLinkedVideoNote,
            "NHS app message to patient:",
            fnOpenScheduledMessages,
            "NHS App",
            null,
            null,
            () => Task.FromResult(true),
            null,
            null,
            false,
            null);
    }

    /// <summary>
    /// NHS App counterpart of the note-link factories. The contact text is fixed rather than read
    /// from the linked message.
    /// </summary>
    public static ThreadItemViewModel? CreateNhsAppMessageNoteLink(
        PatientThreadMessageNoteLink note,
        PatientThreadNhsAppMessage? linkedNhsAppMessage,
        Func<Task<bool>> fnOpenScheduledMessages)
    {
        var sections = _GetSections(note, null, null, linkedNhsAppMessage);
        var failedMessage = _GetMessageFailedTime(linkedNhsAppMessage?.Message);
        var noteModel = sections.Any() ? TaggingViewModel.CreateReadonly(sections) : null;
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);

        var isVideoConsultationMessage = note.LinkType == PatientThreadMessageNoteLink.MessageLinkType.VideoConsult;
        if (linkedNhsAppMessage is not null &&
            isVideoConsultationMessage &&
            note.ShouldHideVideoConsultationNote()) return null;

        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteType = isVideoConsultationMessage ? ThreadItemType.Note : ThreadItemType.FailedDeliveryReceipt;

        return new(
            note.UniqueId,
            noteType,
            _valviRel,
            null,
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            isVideoConsultationMessage,
            null,
            null,
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            isVideoConsultationMessage,
            note.ClinicianUrl?.ToString(),
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            isVideoConsultationMessage,
            null,
            fnOpenScheduledMessages,
            "NHS App",
            failedMessage,
            null,
            () => Task.FromResult(true),
            null,
            null,
            false,
            null);
    }

    /// <summary>
    /// Builds a questionnaire item credited to the patient. The type is Answered when at least one
    /// response exists and Unanswered otherwise, which changes its background, corner radius and
    /// icon.
    /// </summary>
    public static ThreadItemViewModel CreateFlorey(
        PatientInfo patient,
        PatientThreadFlorey note,
        bool canCreateAttachments,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        Func<string, Task> fnOpenPatientAttachment,
        Func<string, string, Task<bool>> fnSoftDeleteAttachment,
        Func<Task<bool>> fnOpenScheduledMessages, 
        bool canWriteToRecord)
    {
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteModel = TaggingViewModel.CreateReadonly(_CreateFloreySections(note, patient.FullName));
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);
        // Despite its name, sender holds the last writer of the questionnaire, not its author;
        // together with lastWrittenAt it only feeds the Saved to Record status text.
        var sender = note.Message.LastWrittenBy;
        var lastWrittenAt = note.Message.LastWrittenAt;

        // Attachments from all responses are flattened and numbered. The open and soft-delete
        // callbacks are bound to each attachment's id.
        var responseAttachments = _CreateAttachmentViewModels(note.Message.Responses, fnOpenPatientAttachment, fnSoftDeleteAttachment);
        return new(
            note.UniqueId,
            note.Message.Responses.Any() ? ThreadItemType.PatientResponseAnswered : ThreadItemType.PatientResponseUnanswered,
            patient.FullName,
            patient.GetPatientThreadInitials(),
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            false,
            null,
            null,
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            sender,
            lastWrittenAt,
            false,
            null,
            responseAttachments,
            canCreateAttachments,
            null,
            false,
            null,
            fnOpenScheduledMessages,
            null, 
            null, 
            null, 
            () => Task.FromResult(true),
            null,
            null, 
            false,
            null);
    }

    /// <summary>
    /// Builds patient-initiated triage matched to a patient. It is the only factory that forwards a
    /// dialog service, so only it can prompt before saving.
    /// </summary>
    public static ThreadItemViewModel CreateTriage(
        PatientInfo patient,
        PatientThreadPatientInitiated note,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        bool canCreateAttachments,
        Func<string, Task> fnOpenPatientInitiatedAttachment,
        Func<string, string, Task<bool>> fnSoftDeletePatientInitiatedAttachment,
        bool canWriteToRecord,
        IDialogService? dialogService)
    {
        return _CreatePatientInitiatedThreadItem(
            patient,
            note,
            fnWriteToRecord,
            writeToRecordState,
            canCreateAttachments,
            fnOpenPatientInitiatedAttachment,
            fnSoftDeletePatientInitiatedAttachment,
            ThreadItemType.PatientTriageMatched,
            canWriteToRecord,
            dialogService);
    }

    /// <summary>
    /// Same as triage, but typed as an appointment request and given no dialog service, so saving
    /// it never prompts.
    /// </summary>
    public static ThreadItemViewModel CreateAppointmentRequest(
        PatientInfo patient,
        PatientThreadPatientInitiated note,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        bool canCreateAttachments,
        Func<string, Task> fnOpenPatientInitiatedAttachment,
        Func<string, string, Task<bool>> fnSoftDeletePatientInitiatedAttachment, 
        bool canWriteToRecord)
    {
        return _CreatePatientInitiatedThreadItem(
            patient,
            note,
            fnWriteToRecord,
            writeToRecordState,
            canCreateAttachments,
            fnOpenPatientInitiatedAttachment,
            fnSoftDeletePatientInitiatedAttachment,
            ThreadItemType.PatientAppointmentRequest,
            canWriteToRecord, 
            null);
    }

    /// <summary>
    /// Shared builder for matched patient-initiated items. It differs from the questionnaire
    /// factory in taking the last writer from write events rather than message fields, and in
    /// supplying a real confirmation delegate.
    /// </summary>
    private static ThreadItemViewModel _CreatePatientInitiatedThreadItem(
        PatientInfo patient,
        PatientThreadPatientInitiated note,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        bool canCreateAttachments,
        Func<string, Task> fnOpenAttachment,
        Func<string, string, Task<bool>> fnSoftDeleteAttachment,
        ThreadItemType threadItemType,
        bool canWriteToRecord, 
        IDialogService? dialogService)
    {
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        
        var noteModel = TaggingViewModel.CreateReadonly(_CreatePatientInitiatedSections(note));
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);
        
        var responseAttachments = _CreateAttachmentViewModels(note.Message.Responses, fnOpenAttachment, fnSoftDeleteAttachment);

        // Only write events recorded for this patient's identity are considered, and the newest
        // wins. With no event, both writer and time are null and a Success status shows just
        // "Saved to Record".
        var writeEvents = note.Message.WriteEventsForPatient(patient.PatientIdentity);
        var writeEvent = writeEvents.OrderByDescending(x => x.WrittenAt).FirstOrDefault();
        var lastWrittenBy = writeEvent?.WrittenBy;
        var lastWrittenAt = writeEvent?.WrittenAt;

        return new(
            note.UniqueId,
            threadItemType,
            patient.FullName,
            patient.GetPatientThreadInitials(),
            timeDisplay,
            noteModel,
            note,
            readReceipts,
            false,
            null,
            null, 
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            lastWrittenBy,
            lastWrittenAt,
            false,
            null,
            responseAttachments,
            canCreateAttachments,
            null,
            false,
            null,
            () => Task.FromResult(true),
            null,
            null,
            null,
            () => _CreateFnWarningMessage(dialogService, threadItemType, note),
            null,
            null, 
            false,
            null);
    }

    /// <summary>
    /// Returns whether the save may proceed. The warning appears only for matched triage with a
    /// dialog service and a non-blank translation language; in every other case it returns true
    /// without asking. Cancel and the default focus both resolve to Negative, so only the explicit
    /// save button yields true.
    /// </summary>
    private static async Task<bool> _CreateFnWarningMessage(IDialogService? dialogService, ThreadItemType threadItemType, PatientThreadPatientInitiated note)
    {
        if(dialogService is not null && threadItemType == ThreadItemType.PatientTriageMatched && !note.Message.TranslationLanguage.IsNullEmptyOrWhiteSpace())
        {
            return await dialogService.CreateMessageDialog(
                    "Warning - please review before saving",
                    "This text may not be in English and may contain characters which may not display accurately in the medical record.",
                    MessageDialogStyle.AffirmativeAndNegative,
                    ex => MessageDialogResult.Negative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Save to record",
                        NegativeButtonText = "Cancel",
                        DefaultButtonFocus = MessageDialogResult.Negative,
                        DialogResultOnCancel = MessageDialogResult.Negative
                    }) == MessageDialogResult.Affirmative;
        }

        return true;
    }

    /// <summary>
    /// Builds a triage item not yet matched to a patient. It is credited to the fixed not-found
    /// text with no initials, which turns on the search icon. It cannot be saved: no permission,
    /// None state, a callback that does nothing, and a type that is not writable. Its attachments
    /// can be opened or deleted, but none can be created.
    /// </summary>
    public static ThreadItemViewModel CreateUnmatchedTriage(
        PatientThreadPatientInitiated note,
        Func<string, Task> fnOpenPatientTriageAttachment,
        Func<string, string, Task<bool>> fnSoftDeleteTriageAttachment)
    {
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var attachments = _CreateAttachmentViewModels(note.Message.Responses, fnOpenPatientTriageAttachment, fnSoftDeleteTriageAttachment);

        var innerMessage = TaggingViewModel.CreateReadonly(_CreatePatientInitiatedSections(note));
        var readReceipts = _CreateReadReceiptsModel(null, note.Message.NoteUserStates);
        return new(
            note.UniqueId,
            ThreadItemType.PatientTriageUnmatched,
            _unmatchedPatient,
            null,
            timeDisplay,
            innerMessage,
            note,
            readReceipts,
            false,
            null,
            null, 
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            false,
            null,
            attachments,
            false,
            null,
            false,
            null,
            () => Task.FromResult(true),
            null,
            null,
            null,
            () => Task.FromResult(true),
            null,
            null, 
            false,
            null);
    }

    /// <summary>
    /// Builds a generic note from markdown, without read receipts. The theme enum is stored as its
    /// name, which NoteThemeCornerRadius later compares as a string.
    /// </summary>
    public static ThreadItemViewModel CreateGenericNote(PatientThreadGenericNote note)
    {
        var timeDisplay = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var noteModel = TaggingViewModel.CreateReadonly(ImmutableArray.Create<ISection>(MarkdownSection.CreateOrNull(note.Message.Markdown)));

        return new(
            note.UniqueId,
            ThreadItemType.GenericNote,
            note.GetSenderDisplay(),
            null,
            timeDisplay,
            noteModel,
            note,
            null,
            false,
            null,
            null, 
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            false,
            null,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            null,
            false,
            null,
            () => Task.FromResult(true), 
            null,
            null,
            note.Message.Theme.ToString(),
            () => Task.FromResult(true),
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Routes a state-change note. Outcome selections become conversation label items, and every
    /// other event becomes a state-change sentence.
    /// </summary>
    public static ThreadItemViewModel CreateTicketEventChange(
        PatientThreadStateChange note,
        ImmutableArray<PatientThreadWriteEvent>? writeToRecordEvents, 
        ImmutableArray<PatientThreadLabelViewModel> conversationOutcomeLabels, 
        Func<PatientThreadLabelViewModel, Task<bool?>> fnEditTicketLabel, 
        bool canWriteToRecord,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        PatientInfo patient, 
        ImmutableArray<PatientThreadStateChange> allConversationLabels, 
        string? conversationErrorMessage=null)
    {
        // Keeps only writes strictly earlier than the note, then takes the newest. Example: writes
        // at 09:00 and 11:00 and an unmatch at 10:00 pick the 09:00 write, which the unmatch
        // sentence then reports. A null event list gives null.
        var lastWriteEvent = writeToRecordEvents?
            .Where(x => x.WrittenAt < note.CreatedAt)
            .OrderByDescending(x => x.WrittenAt)
            .FirstOrDefault();

        if (note.Message.Event == PatientThreadContentStateChange.EventType.OutcomeSelected)
        {
            return _CreateConversationLabelChange(
                note,
                conversationOutcomeLabels,
                fnEditTicketLabel,
                canWriteToRecord,
                fnWriteToRecord,
                writeToRecordState,
                patient,
                allConversationLabels,
                conversationErrorMessage);
        }

        return _CreateStateChange(note, writeToRecordEvents, lastWriteEvent);
    }

    /// <summary>
    /// Builds an outcome label item that can itself be saved to the record. When it is the latest
    /// label, it shows buttons and a menu of outcomes for editing.
    /// </summary>
    private static ThreadItemViewModel _CreateConversationLabelChange(
        PatientThreadStateChange note,
        ImmutableArray<PatientThreadLabelViewModel>? conversationOutcomeLabels,
        Func<PatientThreadLabelViewModel, Task<bool?>> fnEditTicketLabel,
        bool canWriteToRecord,
        Func<bool, Task> fnWriteToRecord,
        WriteToRecordState writeToRecordState,
        PatientInfo patient,
        ImmutableArray<PatientThreadStateChange> allConversationLabels,
        string? conversationErrorMessage=null)
    {
        var isEarliestConversationLabel = false;
        var isLatestConversationLabel = false;
        // Labels are ordered by creation time to tell whether this note is the first one, worded
        // "recorded", or the latest one, which gets buttons. An empty list leaves both false, so
        // the note reads as an edit and shows no buttons.
        if (allConversationLabels.Any())
        {
            var conversationLabels = allConversationLabels.OrderBy(x => x.CreatedAt);
            isLatestConversationLabel = conversationLabels.LastOrDefault()?.UniqueId == note.UniqueId;
            isEarliestConversationLabel = conversationLabels.FirstOrDefault()?.UniqueId == note.UniqueId;
        }
        
        // determine when the ticket label was last saved
        var ticketLabelPatientStateWriteEvent = note.Message.WriteEventsForPatient(patient.PatientIdentity)
            .OrderByDescending(x=>x.WrittenAt)
            .FirstOrDefault();
        // Only the time of that write is kept and the writer is passed as null, so a Success
        // status reads "Saved to Record (time)" without a name.
        var writtenAt = ticketLabelPatientStateWriteEvent?.WrittenAt;

        // The label sentence goes into the state-change model slot rather than NoteModel. The item
        // has no key, sender, initials or time display.
        var conversationLabelChangeModel = TaggingViewModel.CreateReadonly(_CreateConversationLabelChangeModel(note, isEarliestConversationLabel));
        return new(null,
            ThreadItemType.ConversationLabel,
            null,
            null,
            null,
            null,
            note,
            null,
            false,
            null,
            null,
            false,
            null,
            false,
            canWriteToRecord,
            fnWriteToRecord,
            writeToRecordState,
            null,
            writtenAt,
            false,
            null,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            conversationLabelChangeModel,
            false,
            null,
            () => Task.FromResult(true),
            null,
            null,
            null,
            () => Task.FromResult(true),
            fnEditTicketLabel,
            conversationOutcomeLabels,
            isLatestConversationLabel,
            conversationErrorMessage);
    }
    
    /// <summary>
    /// Builds a read-only state-change item whose sentence sits in the state-change slot. Saving is
    /// off: None state, a callback that does nothing, and canWriteToRecord false.
    /// </summary>
    private static ThreadItemViewModel _CreateStateChange(PatientThreadStateChange note, ImmutableArray<PatientThreadWriteEvent>? writeToRecordEvents, PatientThreadWriteEvent? lastWriteEvent)
    {
        var noteModel = TaggingViewModel.CreateReadonly(_CreateStateChangeModel(note, lastWriteEvent));
        return new(
            null,
            ThreadItemType.StateChange,
            null,
            null,
            null,
            null,
            note,
            null,
            false,
            null,
            null,
            false,
            null,
            false,
            false,
            _ => Task.CompletedTask,
            WriteToRecordState.None,
            null,
            null,
            false,
            null,
            ImmutableArray<FloreyAttachmentViewModel>.Empty,
            false,
            noteModel,
            false,
            null,
            () => Task.FromResult(true),
            null,
            null,
            null,
            () => Task.FromResult(true),
            null, 
            null, 
            false,
            null);
    }

    /// <summary>
    /// Flattens attachments from all responses in order, drops nulls, and numbers them from 1 after
    /// filtering, so the numbers have no gaps. Example: responses holding [a, null] and [b] number
    /// a as 1 and b as 2. Deleted attachments stay in the list and carry their deletion text and
    /// tagged model.
    /// </summary>
    private static ImmutableArray<FloreyAttachmentViewModel> _CreateAttachmentViewModels(
        ImmutableArray<PatientThreadContentFlorey.Response> responses, 
        Func<string, Task> openAttachmentFunc,
        Func<string, string, Task<bool>> softDeleteAttachmentFunc)
    {
        return responses
            .SelectMany(x => x.PatientAttachments)
            .WhereNotNull()
            .Select((x, nx) => new FloreyAttachmentViewModel(
                nx + 1, 
                x.HasBeenDeleted, 
                x.SoftDelete is not null ? _CreateSoftDeletedMessage(x.SoftDelete) : null,
                () => openAttachmentFunc(x.AttachmentId),
                r => softDeleteAttachmentFunc(x.AttachmentId, r),
                x.SoftDelete is not null ? TaggingViewModel.CreateReadonly(_CreateSoftDeleteModel(x.SoftDelete)) : null))
            .ToImmutableArray();
    }
    
    /// <summary>
    /// Builds the body of a patient-initiated item in this order: request type, optional
    /// translation line, optional submission note, a blank line, then the grouped responses.
    /// </summary>
    private static ImmutableArray<ISection> _CreatePatientInitiatedSections(PatientThreadPatientInitiated note)
    {
        return
        [
            new TextSection(note.Message.RequestType, TextSection.StyleFlags.None),
            .._MapTranslationLanguage(note.Message.TranslationLanguage),
            .._MapSubmissionNote(note.Message.SubmissionNote),
            TextSection.Newline,
            .._MapFloreyResponses(note.Message.Responses)
        ];
    }
    
    /// <summary>
    /// Turns a delivery status into its caption. Scheduled shows the planned send time when known.
    /// Sent shows the update time when known. Cancelled always reads as a cancelled schedule.
    /// Unknown, Delivered and Failed show the status name, followed by the bracketed update time
    /// when present. Example: Failed with an update time gives "Failed (" plus the formatted time
    /// plus ")".
    /// </summary>
    private static string _MapDeliveryStatus(
        PatientThreadContentMessage.MessageDeliveryStatus deliveryStatus,
        DateTimeOffset? deliveryStatusUpdatedAt,
        DateTimeOffset? deliveryScheduledFor)
    {
        // Computed up front because the last three named statuses and the fallback all return it.
        var updatedDisplay = deliveryStatusUpdatedAt.HasValue ? $"{deliveryStatus} ({DateTimeHelpers.ToDisplayDateAndTime(deliveryStatusUpdatedAt)})" : deliveryStatus.ToString();

        switch (deliveryStatus)
        {
            case PatientThreadContentMessage.MessageDeliveryStatus.Scheduled when deliveryScheduledFor is null:
                return "Scheduled";
            case PatientThreadContentMessage.MessageDeliveryStatus.Scheduled when deliveryScheduledFor is not null:
                return $"Scheduled to send on ({DateTimeHelpers.ToDisplayDateAndTime(deliveryScheduledFor)})";
            case PatientThreadContentMessage.MessageDeliveryStatus.Sent when deliveryStatusUpdatedAt is null:
                return "Sent";
            case PatientThreadContentMessage.MessageDeliveryStatus.Sent when deliveryStatusUpdatedAt is not null:
                return $"Sent ({DateTimeHelpers.ToDisplayDateAndTime(deliveryStatusUpdatedAt)})";
            case PatientThreadContentMessage.MessageDeliveryStatus.Cancelled:
                return "Scheduled message cancelled";
            case PatientThreadContentMessage.MessageDeliveryStatus.Unknown:
            case PatientThreadContentMessage.MessageDeliveryStatus.Delivered:
            case PatientThreadContentMessage.MessageDeliveryStatus.Failed:
                return updatedDisplay;
            // A value outside the named ones is logged and still gets the generic caption, so an
            // unexpected status never throws here.
            default:
                Log.Warning("Invalid DeliveryStatus in _MapDeliveryStatus: {deliveryStatus}", deliveryStatus);
                return updatedDisplay;
        }
    }

    /// <summary>
    /// Foreground for the caption: green for Delivered, red for Failed, and grey for everything
    /// else, including Sent and Scheduled.
    /// </summary>
    private static Brush? _MapDeliveryStatusToColour(PatientThreadContentMessage.MessageDeliveryStatus deliveryStatus) => deliveryStatus switch
    {
        PatientThreadContentMessage.MessageDeliveryStatus.Delivered => BrushesHelper.Green.Intensity100,
        PatientThreadContentMessage.MessageDeliveryStatus.Failed => BrushesHelper.Red.Intensity130,
        _ => BrushesHelper.GreyScale.Metal,
    };

    /// <summary>
    /// Chooses sections by link type. Each note-link factory passes at most one linked message and
    /// nulls for the other two, and _BuildFailedSections relies on that to pick the recipient text.
    /// </summary>
    private static ImmutableArray<ISection> _GetSections(
        PatientThreadMessageNoteLink note,
        PatientThreadSMS? linkedSms,
        PatientThreadEmail? linkedEmail,
        PatientThreadNhsAppMessage? linkedNhsAppMessage)
    {
        return note.LinkType switch
        {
            PatientThreadMessageNoteLink.MessageLinkType.FailedDeliveryReceipt => 
            [
                .._BuildFailedSections(note, linkedSms?.Message, linkedEmail?.Message, linkedNhsAppMessage?.Message)
            ],
            PatientThreadMessageNoteLink.MessageLinkType.FallbackFailed => [.._BuildSmsFallbackFailedSections(note)],
            PatientThreadMessageNoteLink.MessageLinkType.VideoConsult => [],
            _ => []
        };
    }

    /// <summary>
    /// Builds a failure sentence in pieces. Example: a failed SMS sent by a user named X gives
    /// "Could not deliver SMS", " from X", then " to " with the quoted mobile number and a full
    /// stop, then a newline.
    /// </summary>
    private static IEnumerable<ISection> _BuildFailedSections(
        PatientThreadMessageNoteLink note,
        PatientThreadContentSMS? linkedSmsMessage,
        PatientThreadContentEmail? linkedEmailMessage,
        PatientThreadContentNhsAppMessage? linkedNhsAppMessage)
    {
        var messageTypeDisplay = _GetMessageTypeDisplay(note.Message.LinkedMessageType);
        yield return new TextSection($"Could not deliver {messageTypeDisplay}", TextSection.StyleFlags.None);

        // With no linked message the receipt stops after the first sentence, with no sender,
        // recipient or closing newline.
        if (linkedSmsMessage is null && linkedEmailMessage is null && linkedNhsAppMessage is null) yield break;

        // The sender comes from whichever linked message is present; a message without a sender
        // skips the " from" piece.
        var sender = linkedSmsMessage?.SentBy ?? linkedEmailMessage?.SentBy ?? linkedNhsAppMessage?.SentBy;
        if (sender is not null)
            yield return new TextSection($" from {sender.Name}", TextSection.StyleFlags.None);

        // NHS app messages are sent to the patient's registered NHS account and don't have a trackable recipient number via our user interface
        if ((linkedNhsAppMessage is null && linkedSmsMessage is not null) || linkedEmailMessage is not null)
        {
            // The email is read only when no SMS is linked, and the condition above guarantees an
            // email is present in that case.
            var recipient = linkedSmsMessage is not null ? linkedSmsMessage.MobileNumber : linkedEmailMessage!.EmailAddress;
            yield return new TextSection($" to '{recipient}'.", TextSection.StyleFlags.None);
        }
        
        // Only an NHS App message with no SMS and no email gets the fixed recipient text; if an
        // SMS were also linked, no recipient piece would be produced.
        if (linkedNhsAppMessage is not null && linkedSmsMessage is null && linkedEmailMessage is null)
            yield return new TextSection(" to 'NHS app'.", TextSection.StyleFlags.None);

        yield return TextSection.Newline;
    }

    /// <summary>
    /// States that the main message arrived but its SMS fallback did not. The channel wording comes
    /// from the linked message type, with "Unknown" for any other type.
    /// </summary>
    private static IEnumerable<ISection> _BuildSmsFallbackFailedSections(PatientThreadMessageNoteLink note)
    {
        var messageType = note.Message.LinkedMessageType switch
        {
            PatientThreadContentMessageNoteLink.MessageType.Sms => "via SMS",
            PatientThreadContentMessageNoteLink.MessageType.PatientEmail => "via Email",
            PatientThreadContentMessageNoteLink.MessageType.NhsAppMessage => "to NHS App",
            _ => "Unknown"
        };
        
        yield return new TextSection($"Message delivered {messageType} but could not deliver SMS fallback.", TextSection.StyleFlags.None);
    }

    /// <summary>
    /// Prefixes "Failed " to the linked message's status-update time. The parameter accepts any
    /// message kind, and each note-link factory passes its own.
    /// </summary>
    private static string _GetMessageFailedTime(PatientThreadContentMessage? linkedSmsMessage) => 
        $"Failed {DateTimeHelpers.ToDisplayDateAndTime(linkedSmsMessage?.DeliveryStatusUpdatedAt)}";
    
    /// <summary>
    /// Channel name used in "Could not deliver ..."; types without a case read "Unknown".
    /// </summary>
    private static string _GetMessageTypeDisplay(PatientThreadContentMessageNoteLink.MessageType messageType)
    {
        return messageType switch
        {
            PatientThreadContentMessageNoteLink.MessageType.Sms => "SMS",
            PatientThreadContentMessageNoteLink.MessageType.PatientEmail => "Email",
            PatientThreadContentMessageNoteLink.MessageType.NhsAppMessage => "NHS App message",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Opens with the patient's name. With no responses, the whole body is one sentence saying the
    /// named questionnaire was not completed. Otherwise a "has responded:" line is followed by the
    /// generated content.
    /// </summary>
    private static ImmutableArray<ISection> _CreateFloreySections(PatientThreadFlorey note, string fullName)
    {
        var introSegment = $"Patient {fullName} has";
        if (!note.Message.Responses.Any())
            return ImmutableArray.Create<ISection>(new TextSection($"{introSegment} not completed their {note.FloreyName}.", TextSection.StyleFlags.None));
        return 
        [
            ..new ISection[] {new TextSection($"{introSegment} responded:", TextSection.StyleFlags.None)},
            .._GeneratePatientThreadContent(note),
        ];
    }

    private static IEnumerable<ISection> _GeneratePatientThreadContent(PatientThreadFlorey note)
    {
        var sections = new List<ISection>();
        // A non-blank pre-rendered markdown body replaces everything else. Only when it is blank
        // are the grouped responses and the reference built from the raw data.
        if (note.Message.PatientThreadMarkdown.IsNullEmptyOrWhiteSpace())
        {
            sections.AddRange(_MapFloreyResponses(note.Message.Responses));
            sections.AddRange(_ToFloreyReference(note.Message.Reference));
        }
        else
        {
            sections.Add(MarkdownSection.CreateOrNull(note.Message.PatientThreadMarkdown));
        }

        return sections;
    }

    /// <summary>
    /// A null note adds nothing; any non-null note, even an empty one, adds a line break and the
    /// text.
    /// </summary>
    private static IEnumerable<ISection> _MapSubmissionNote(string? submissionNote)
    {
        if (submissionNote is not null)
        {
            yield return TextSection.Newline;
            yield return new TextSection(submissionNote, TextSection.StyleFlags.None);
        }
    }

    /// <summary>
    /// A null or empty language adds nothing; otherwise a line break and the translation notice are
    /// added.
    /// </summary>
    private static IEnumerable<ISection> _MapTranslationLanguage(string? translationLanguage)
    {
        if (!translationLanguage.IsNullOrEmpty())
        {
            yield return TextSection.Newline;
            yield return new TextSection($"Patient has translated form to: {translationLanguage}", TextSection.StyleFlags.None);
        }
    }
    
    /// <summary>
    /// Drops responses with no display, groups them by display section, orders groups by key, and
    /// emits one markdown section per group, with a divider before every group except the first.
    /// Example: section 1 holding Q1/A1 and Q2/A2 and section 2 holding Q3/A3 give a two-line
    /// markdown block, a divider, then a one-line block.
    /// </summary>
    private static IEnumerable<ISection> _MapFloreyResponses(ImmutableArray<PatientThreadContentFlorey.Response> responses) =>
        responses
            .Where(x => x.Display is not null)
            .GroupBy(x => x.Display?.Section ?? default).OrderBySafe(x => x.Key).Select((x, nx) => (items: x.AsEnumerable(), index: nx))
            .SelectMany(x => ((x.index > 0 ? new[] { MarkdownSection.Divider } : Array.Empty<ISection>())
                    .Concat
                        (_ToFloreyMarkdownDisplay(x.items.SelectMany(t => _ToFloreyString(t.Display)))!)
            ));

    /// <summary>
    /// Joins all lines of one group into a single markdown block; a null input yields nothing.
    /// </summary>
    private static IEnumerable<ISection>? _ToFloreyMarkdownDisplay(IEnumerable<string>? sectionMessage)
    {
        if (sectionMessage == null)
            yield break;

        // two spaces at the end of the line is the way to ensure we don't merge the responses into one line
        yield return MarkdownSection.CreateOrNull(string.Join("  \n", sectionMessage.ToArray()))!;
    }
    
    /// <summary>
    /// Formats one response. A question gives a bold "Question:" followed by the answer, with the
    /// answer's newlines turned into markdown hard breaks. With no question, a non-blank answer is
    /// returned unchanged; if both are blank, nothing is returned. Example: question "Pain" and
    /// answer "Yes\nLeft side" give "**Pain:** Yes", two spaces, a newline, then "Left side".
    /// </summary>
    private static IEnumerable<string> _ToFloreyString(PatientThreadContentFlorey.FloreyResponseDisplay? display)
    {
        if (display is null)
            yield break;
        if (!display.Question.IsNullEmptyOrWhiteSpace())
        {
            yield return "**" + display.Question + ":** " + display.Answer?.Replace("\n", "  \n");
        }
        else if (!display.Answer.IsNullEmptyOrWhiteSpace())
        {
            // Keep answer with original formatting
            yield return display.Answer ?? "";
        }
    }

    /// <summary>
    /// Adds the reference text after two line breaks under a bold heading, then the link on its own
    /// line. Each part is skipped when blank, and a null reference adds nothing.
    /// </summary>
    private static IEnumerable<ISection> _ToFloreyReference(PatientThreadContentFlorey.FloreyReference? reference)
    {
        if (reference is null)
        {
            yield break;
        }

        if (!reference.Text.IsNullEmptyOrWhiteSpace())
        {
            yield return TextSection.Newline;
            yield return TextSection.Newline;
            yield return new TextSection("Reference:", TextSection.StyleFlags.Bold);
            yield return TextSection.Newline;
            yield return new TextSection(reference.Text, TextSection.StyleFlags.None);
        }

        if (!reference.Link.IsNullEmptyOrWhiteSpace())
        {
            yield return TextSection.Newline;
            yield return new TextSection(reference.Link ?? "", TextSection.StyleFlags.None);
        }
    }
    
    /// <summary>
    /// Builds a state-change sentence from tagged user sections and plain text, with the event time
    /// appended to each wording.
    /// </summary>
    private static ImmutableArray<ISection> _CreateStateChangeModel(PatientThreadStateChange note, PatientThreadWriteEvent? writeToRecord)
    {
        // A null actor is rendered as the bot name in plain text; any other user becomes a reply
        // tag.
        ISection UserTagIfNotNull(PatientThreadUser? user) => user == null ? new TextSection(_valviRelBot, TextSection.StyleFlags.None) : new TagSection(TagItem.FromUserForReplyTags(user));
        ISection? UserGroupTagIfNotNull(PatientThreadUserGroup? userGroup) => userGroup == null ? null : new TagSection(TagItem.FromUserForReplyTags(userGroup));
        // A group assignee becomes a group tag. A null assignee, or a mapping that yields null,
        // falls back to the word "someone".
        ISection GetAssignee(TicketAssignee? assignee) => assignee?.Map<ISection>(UserTagIfNotNull, UserGroupTagIfNotNull) ?? new TextSection("someone", TextSection.StyleFlags.None);
        // The matched patient is never named; the sentence always says "a patient".
        ISection GetMatchedPatient() => new TextSection("a patient", TextSection.StyleFlags.None);
        var eventDisplayTime = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var message = note.Message;
        switch (message.Event)
        {
            case PatientThreadContentStateChange.EventType.Assignment:
                return 
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" assigned the conversation to ", TextSection.StyleFlags.None),
                    GetAssignee(message.Assignee),
                    new TextSection($" at {eventDisplayTime}.", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.TicketDone:
                return
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" marked the conversation done at " + eventDisplayTime + ".", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.TicketReOpened:
                return
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" re-opened the conversation at " + eventDisplayTime + ".", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.MatchPatient:
                return
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" matched the conversation to ", TextSection.StyleFlags.None),
                    GetMatchedPatient(),
                    new TextSection(" at " + eventDisplayTime + ".", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.UnmatchPatient:
                var noteModels = ImmutableArray.Create<ISection>(
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" unmatched the conversation from the patient at " + eventDisplayTime + ".", TextSection.StyleFlags.None));
                // Without an earlier write the sentence ends here. With one, it adds who saved to
                // a medical record and when, followed by the instruction to rectify it.
                if (writeToRecord is null) return [..noteModels];
                                
                return noteModels.AddRange(new ISection[] {
                        new TextSection(" This was previously saved to a patient's medical record by ", TextSection.StyleFlags.None),
                        UserTagIfNotNull(writeToRecord.WrittenBy),
                        new TextSection(" at "  + DateTimeHelpers.ToTimeDisplay(writeToRecord.WrittenAt) + ", you will need to rectify this according to your organisation's policies and procedures.", TextSection.StyleFlags.None)
                    });
                
            case PatientThreadContentStateChange.EventType.TicketUrgent:
                return 
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" marked the conversation as urgent at " + eventDisplayTime + ".", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.TicketNonUrgent:
                return
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" marked the conversation as not urgent at " + eventDisplayTime + ".", TextSection.StyleFlags.None)
                ];
            case PatientThreadContentStateChange.EventType.OutcomeSelected:
            {
                return
                [
                    UserTagIfNotNull(message.CreatedBy),  
                    new TextSection(" recorded the outcome as " + message.ConversationLabel + " at " + eventDisplayTime + ".", TextSection.StyleFlags.None),
                ];
            }
            // Any event without a case throws ArgumentOutOfRangeException, which then propagates
            // out of CreateTicketEventChange.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The first outcome label reads "recorded the outcome as"; later ones read "edited the outcome
    /// to be". Any other event throws, but the only caller reaches this method only for outcome
    /// selections.
    /// </summary>
    private static ImmutableArray<ISection> _CreateConversationLabelChangeModel(PatientThreadStateChange note, bool isFirstConversationOutcomeLabel)
    {
        ISection UserTagIfNotNull(PatientThreadUser? user) => user == null ? new TextSection(_valviRelBot, TextSection.StyleFlags.None) : new TagSection(TagItem.FromUserForReplyTags(user));
        var eventDisplayTime = DateTimeHelpers.ToTimeDisplay(note.CreatedAt);
        var message = note.Message;
        if (message.Event == PatientThreadContentStateChange.EventType.OutcomeSelected)
        {
            var conversationLabelText = isFirstConversationOutcomeLabel
                ? " recorded the outcome as " + message.ConversationLabel+ " at " + eventDisplayTime + "."
                : " edited the outcome to be " + message.ConversationLabel + " at " + eventDisplayTime + ".";
            
            return
            [
                UserTagIfNotNull(message.CreatedBy), 
                new TextSection(conversationLabelText, TextSection.StyleFlags.None),
            ];
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Plain-text deletion notice; a missing user reads "A User". The date is formatted as ddd dd
    /// MMM yyyy: abbreviated weekday, two-digit day, abbreviated month and four-digit year.
    /// </summary>
    private static string _CreateSoftDeletedMessage(PatientThreadContentFlorey.PatientAttachment.SoftDeleteEvent del)
    {
        var deleteTimeOfDay = DateTimeHelpers.ToTimeDisplay(del.DeleteTime);
        var userName = del.User?.Name ?? "A User";
        return $"{userName} deleted the attachment at {deleteTimeOfDay} on {del.DeleteTime:ddd dd MMM yyyy}. Reason: {del.Reason}.";
    }
    
    /// <summary>
    /// The same notice as display sections: a user tag or "A User", the time and date, a line
    /// break, then the reason.
    /// </summary>
    private static ImmutableArray<ISection> _CreateSoftDeleteModel(PatientThreadContentFlorey.PatientAttachment.SoftDeleteEvent del)
    {
        var deleteTimeOfDay = DateTimeHelpers.ToTimeDisplay(del.DeleteTime);
        var user = del.User;
        var dateMessage = new TextSection(
            $" deleted the attachment at {deleteTimeOfDay} on {del.DeleteTime:ddd dd MMM yyyy}.",
            TextSection.StyleFlags.None);
        var reason = new TextSection("Reason: " + del.Reason + ".", TextSection.StyleFlags.None);
        ISection userTag = user == null ? new TextSection(("A User"), TextSection.StyleFlags.None) : new TagSection(TagItem.FromUserForReplyTags(user));
        return ImmutableArray.Create(
            userTag,
            dateMessage,
            TextSection.Newline, 
            reason);
    }
    
    /// <summary>
    /// Bundles the five outputs of _GetWriteToRecordMapping, which the constructor copies into
    /// properties and the saving field.
    /// </summary>
    private readonly struct WriteToRecordMapping
    {
        public WriteToRecordMapping(bool isSavingToRecord, string? statusText, Brush statusBrush, bool showWriteToRecordButton, IconKind iconKind)
        {
            IsSavingToRecord = isSavingToRecord;
            StatusText = statusText;
            StatusBrush = statusBrush;
            ShowWriteToRecordButton = showWriteToRecordButton;
            IconKind = iconKind;
        }

        public bool IsSavingToRecord { get; }
        public string? StatusText { get; }
        public Brush StatusBrush { get; }
        public bool ShowWriteToRecordButton { get; }
        public IconKind IconKind { get; }
    }

    /// <summary>
    /// The bot name is both the fallback actor text in state sentences and the value
    /// ShowValviRelBotIcon checks for.
    /// </summary>
    private const string _valviRelBot = "valviRel Bot";
    /// <summary>
    /// Sender shown on every message note link.
    /// </summary>
    private const string _valviRel = "valviRel";
    /// <summary>
    /// Sender for unmatched triage; ShowUnmatchedPatientIcon compares against it.
    /// </summary>
    private const string _unmatchedPatient = "Patient not found";
    private bool _showNoteSpinner;
    private string _copyLinkButtonText = "Copy link";
    /// <summary>
    /// Seeded by the constructor from the write mapping; afterwards it changes only through
    /// IsSavingToRecord.
    /// </summary>
    private bool _isSavingToRecord;
    private bool _showSavingConversationLabelProgress;
    private string? _showConversationLabelErrorMessage;

    /// <summary>
    /// Drives layout and behaviour, since most computed properties below switch on it. None is not
    /// produced by any factory in this class.
    /// </summary>
    public enum ThreadItemType
    {
        None,
        Note,
        MessageToPatient,
        Information,
        StateChange,
        PatientResponseAnswered,
        PatientResponseUnanswered,
        PatientTriageMatched,
        PatientTriageUnmatched,
        FailedDeliveryReceipt,
        PatientAppointmentRequest, 
        GenericNote, 
        ConversationLabel
    }

    /// <summary>
    /// Outer margins by type, with the bottom margin fixed at 10 unless a case overrides it. A type
    /// without a case, such as GenericNote or ConversationLabel, throws ArgumentOutOfRangeException
    /// when read.
    /// </summary>
    public Thickness OuterPanelMargin
    {
        get
        {
            var bottomMargin = 10;
            switch (Type)
            {
                case ThreadItemType.Note:
                case ThreadItemType.PatientResponseAnswered:
                case ThreadItemType.PatientResponseUnanswered:
                case ThreadItemType.PatientTriageMatched:
                case ThreadItemType.PatientTriageUnmatched:
                case ThreadItemType.FailedDeliveryReceipt:
                case ThreadItemType.PatientAppointmentRequest:
                    // Grouped notes and video-consultation notes drop their top margin so they sit
                    // directly under the item above. Example: a video consultation note link gives
                    // (15, 0, 5, 10).
                    var topMargin = (ShowNoteInGroup || IsPatientMessageWithVideoConsultation) ? 0 : 10;
                    return new(15, topMargin, 5, bottomMargin);
                case ThreadItemType.MessageToPatient: 
                    // A message with a linked video note drops its bottom margin, giving (15, 10,
                    // 5, 0), so it touches the note below.
                    var bottomMarginOfMessageNote = IsPatientMessageWithVideoConsultation ? 0 : bottomMargin;
                    return new(15, 10, 5, bottomMarginOfMessageNote);
                case ThreadItemType.Information:
                    return new(0, 10, 0, bottomMargin);
                case ThreadItemType.StateChange:
                    return new(15, 10, 5, bottomMargin);
                case ThreadItemType.None:
                    return new(10);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    
    /// <summary>
    /// Shared defaults reused by the border properties below. Thickness and CornerRadius are
    /// structs, so each read returns a copy.
    /// </summary>
    private static readonly Thickness _defaultBorderMargin = new(3, 5, 20, 0);
    private static readonly Thickness _defaultBorderThickness = new(1, 1, 1, 1);
    private static readonly CornerRadius _defaultCornerRadius = new(4, 4, 4, 4);

    public Thickness PatientMessageBorderMargin => _defaultBorderMargin;
    /// <summary>
    /// With a linked video note the message border loses its bottom edge and bottom corners. The
    /// FromPatient border loses its top edge and top corners, so two stacked boxes form one
    /// outline.
    /// </summary>
    public Thickness PatientMessageBorderThickness => IsPatientMessageWithVideoConsultation
        ? new Thickness(1, 1, 1, 0)
        : _defaultBorderThickness;

    public CornerRadius PatientMessageBorderRadius => IsPatientMessageWithVideoConsultation
        ? new CornerRadius(4, 4, 0, 0)
        : _defaultCornerRadius;

    public Thickness NoteBorderMargin => _defaultBorderMargin;

    public Thickness NoteBorderThickness => _defaultBorderThickness;

    public CornerRadius NoteBorderRadius => _defaultCornerRadius;

    public Thickness FromPatientBorderMargin => IsPatientMessageWithVideoConsultation
        ? new Thickness(3, 0, 20, 0)
        : _defaultBorderMargin;

    public Thickness FromPatientBorderThickness => IsPatientMessageWithVideoConsultation
        ? new Thickness(1, 0, 1, 1)
        : _defaultBorderThickness;

    public CornerRadius FromPatientBorderRadius => IsPatientMessageWithVideoConsultation
        ? new CornerRadius(0, 0, 4, 4)
        : _defaultCornerRadius;

    /// <summary>
    /// Video-consultation items get a blue fill and blue border; others get white with a grey
    /// border.
    /// </summary>
    public Brush FromPatientBackground => IsPatientMessageWithVideoConsultation
        ? BrushesHelper.Blue.Intensity5
        : BrushesHelper.GreyScale.White;

    public Brush FromPatientBorderBrush => IsPatientMessageWithVideoConsultation
        ? BrushesHelper.Blue.Intensity50
        : BrushesHelper.GreyScale.Stone;

    /// <summary>
    /// Only a Failed status tints the outgoing message border red.
    /// </summary>
    public Brush ToPatientBorderBrush => PatientMessageDeliveryStatus == PatientThreadContentMessage.MessageDeliveryStatus.Failed
        ? BrushesHelper.Red.Intensity50
        : BrushesHelper.GreyScale.Silver;
    
    /// <summary>
    /// Only Failed and Cancelled get their own icon. Every other status, including
    /// Unknown, falls back to the sent icon, and ShowMessageDeliveryStatusIcon hides that icon for
    /// those statuses anyway.
    /// </summary>
    public IconKind MessageDeliveryStatusIconKind => PatientMessageDeliveryStatus switch
    {
        PatientThreadContentMessage.MessageDeliveryStatus.Failed => IconKind.Error,
        PatientThreadContentMessage.MessageDeliveryStatus.Cancelled => IconKind.Cross,
        _ => IconKind.Tick
    };

    public bool ShowMessageDeliveryStatusIcon => PatientMessageDeliveryStatus is
        PatientThreadContentMessage.MessageDeliveryStatus.Failed or
        PatientThreadContentMessage.MessageDeliveryStatus.Cancelled;

    /// <summary>
    /// Background and border tints share one mapping at two intensities: blue for Sent, yellow for
    /// Scheduled, transparent otherwise.
    /// </summary>
    public Brush MessageDeliveryStatusBackgroundBrush => _MapDeliveryStatusBrush(PatientMessageDeliveryStatus, BrushesHelper.Intensity.Intensity10);
    public Brush MessageDeliveryStatusBorderBrush => _MapDeliveryStatusBrush(PatientMessageDeliveryStatus, BrushesHelper.Intensity.Intensity25);

    /// <summary>
    /// Matched triage, answered questionnaires and appointment requests are blue; unmatched triage
    /// and unanswered questionnaires fall to yellow.
    /// </summary>
    public Brush PatientMessageBackground => Type is ThreadItemType.PatientTriageMatched || Type is ThreadItemType.PatientResponseAnswered || Type is ThreadItemType.PatientAppointmentRequest ? BrushesHelper.Blue.Intensity5 : BrushesHelper.Yellow.Intensity5;
    public Brush PatientMessageBorder => Type is ThreadItemType.PatientTriageMatched || Type is ThreadItemType.PatientResponseAnswered || Type is ThreadItemType.PatientAppointmentRequest ? BrushesHelper.Blue.Intensity25 : BrushesHelper.Yellow.Intensity25;
    /// <summary>
    /// Radius 50 makes unanswered questionnaire boxes pill-shaped.
    /// </summary>
    public CornerRadius PatientMessageCornerRadius => Type is ThreadItemType.PatientResponseUnanswered ? new CornerRadius(50) : new CornerRadius(4);
    /// <summary>
    /// Type-only test for record-saving controls in patient boxes. It ignores permission and write
    /// state, covers every ConversationLabel whether latest or not, and leaves out
    /// MessageToPatient.
    /// </summary>
    public bool CanPatientResponseSaveToRecord => Type is ThreadItemType.PatientTriageMatched or ThreadItemType.PatientResponseAnswered or ThreadItemType.PatientResponseUnanswered or ThreadItemType.PatientAppointmentRequest or ThreadItemType.ConversationLabel;
    
    public string? ThreadItemKey { get; }
    public ThreadItemType Type { get; }
    public bool IsInformation => Type == ThreadItemType.Information;
    /// <summary>
    /// A note without a source note counts as internal; otherwise the source note's own type
    /// decides.
    /// </summary>
    public bool IsInternalNote => Type == ThreadItemType.Note && (SourceNote?.Type.IsFromUser() ?? true);
    public bool IsNoteFromPatient => Type == ThreadItemType.Note && (SourceNote?.Type.IsFromPatient() ?? false);
    /// <summary>
    /// Items that take part in read tracking: internal notes, patient notes, every
    /// patient-originated type and failure receipts.
    /// </summary>
    public bool CanBeMarkedAsRead => IsInternalNote || IsNoteFromPatient || IsFromPatient || IsFailedDeliveryReceipt; 
    public bool IsPatientMessage => Type is ThreadItemType.MessageToPatient;
    public bool IsFailedDeliveryReceipt => Type == ThreadItemType.FailedDeliveryReceipt;
    public bool IsGenericNote => Type == ThreadItemType.GenericNote;
    public string? NoteTheme { get; }
    /// <summary>
    /// Only the Information theme gets small square corners; every other theme, and a null theme,
    /// becomes a pill.
    /// </summary>
    public CornerRadius NoteThemeCornerRadius => NoteTheme == PatientThreadContentGenericNote.GenericNoteTheme.Information.ToString()
        ? new CornerRadius(4) 
        : new CornerRadius(50);
    public bool IsFromPatient =>
        Type == ThreadItemType.PatientResponseAnswered ||
        Type == ThreadItemType.PatientResponseUnanswered ||
        Type == ThreadItemType.PatientTriageMatched ||
        Type == ThreadItemType.PatientTriageUnmatched ||
        Type == ThreadItemType.PatientAppointmentRequest;
    /// <summary>
    /// Unmatched triage shows the search icon and unanswered questionnaires the information icon
    /// instead of the patient icon.
    /// </summary>
    public bool ShowPatientIcon =>
        Type == ThreadItemType.PatientResponseAnswered ||
        Type == ThreadItemType.PatientTriageMatched ||
        Type == ThreadItemType.PatientAppointmentRequest;
    public bool ShowPatientSearchIcon => Type == ThreadItemType.PatientTriageUnmatched;
    public bool ShowPatientInformationIcon => Type == ThreadItemType.PatientResponseUnanswered;
    public bool IsStateChange => Type == ThreadItemType.StateChange;
    public bool IsConversationLabel => Type == ThreadItemType.ConversationLabel;
    public string? Sender { get; }
    public string? Initials { get; }
    public string TimeDisplay { get; }
    public bool IsPatientMessageWithVideoConsultation { get; }
    public TaggingViewModel? NoteModel { get; }
    public IPatientThreadActionableNote? SourceNote { get; }
    public ReadReceiptsViewModel? ReadReceipts { get; }
    public bool ShowNoteInGroup { get; }
    /// <summary>
    /// A grouped note hides both its sender and its initials.
    /// </summary>
    public bool ShowNoteSender => !ShowNoteInGroup;
    public bool ShowNoteInitials => !ShowNoteInGroup && !string.IsNullOrEmpty(Initials);
    /// <summary>
    /// The bot and not-found icons appear only when no initials were supplied alongside the
    /// matching sender text.
    /// </summary>
    public bool ShowValviRelBotIcon => Sender == _valviRelBot && string.IsNullOrEmpty(Initials);
    public bool ShowUnmatchedPatientIcon => Sender == _unmatchedPatient && string.IsNullOrEmpty(Initials);

    public bool ShowNoteSpinner
    {
        get => _showNoteSpinner;
        set => SetProperty(ref _showNoteSpinner, value);
    }

    /// <summary>
    /// Plain auto-property with no change notification; the view writes it and the save command
    /// reads it at execution time.
    /// </summary>
    public bool IncludeAttachmentsChecked { get; set; }
    public bool AllowCreateAttachments { get; }
    /// <summary>
    /// Each read asks the icon helper again.
    /// </summary>
    public ImageSource? CopyIcon => SvgIconsHelper.GetIcon("Line.Copy", BrushesHelper.Blue.Intensity100);
    public string? WriteToRecordStatus { get; }
    public bool ShowWriteToRecordButton { get; }
    public bool ShowCannotWriteToRecordWarning { get; }
    public ImageSource? InfoIcon => SvgIconsHelper.GetIcon("Line.Info", BrushesHelper.GreyScale.Night);
    public Brush WriteToRecordStatusForeground { get; }
    public IconKind WriteToRecordStatusIcon { get; }
    public bool IsSavingToRecord
    {
        get => _isSavingToRecord;
        private set => SetProperty(ref _isSavingToRecord, value);
    }

    public ICommand WriteToRecordCommand { get; }
    public bool ShowVideoButtons { get; }
    public ICommand JoinVideoCommand { get; }
    public ICommand CopyVideoLinkToClipboardCommand { get; }
    public string CopyLinkButtonText
    {
        get => _copyLinkButtonText;
        private set => SetProperty(ref _copyLinkButtonText, value);
    }
    
    public ImmutableArray<FloreyAttachmentViewModel> PatientAttachments { get; }
    /// <summary>
    /// Counts deleted attachments too, since they stay in the list.
    /// </summary>
    public bool HasPatientAttachments => PatientAttachments.Any();
    public TaggingViewModel? PatientMessageInnerMessage { get; }
    public string? PatientMessageDeliveryStatusMessage { get; }
    public Brush? PatientMessageDeliveryStatusForeground { get; }

    public string? PatientMessageSubject { get; }
    /// <summary>
    /// Only a scheduled message shows the scheduled-messages link, and a scheduled message also
    /// hides its contact address.
    /// </summary>
    public bool ShowScheduledMessagesLink => PatientMessageDeliveryStatus == PatientThreadContentMessage.MessageDeliveryStatus.Scheduled;
    public ICommand OpenScheduledMessagesLink { get; }
    private PatientThreadContentMessage.MessageDeliveryStatus PatientMessageDeliveryStatus { get; }
    public bool ShowContactAddress => ContactAddress is not null && PatientMessageDeliveryStatus != PatientThreadContentMessage.MessageDeliveryStatus.Scheduled;
    public string? ContactAddress { get; }
    public bool ShowNewMessageLine { get; }
    public string? DateDisplay { get; }
    public bool ShowDateLine { get; }
    public TaggingViewModel? StateChangeModel { get; }

    private ImmutableArray<PatientThreadLabelViewModel> ConversationLabels { get; set; }
    /// <summary>
    /// Rebuilt on every read, with one menu item per label, each bound to EditTicketLabel.
    /// Non-label items have an empty list, so the null-forgiving access is never used for them.
    /// </summary>
    public ImmutableArray<DropDownMenuItem> ConversationLabelMenuItems => ConversationLabels.ToImmutableArray(x => _CreateMenuItem(x, EditTicketLabel!));
    public Func<PatientThreadLabelViewModel, Task<bool?>>? EditTicketLabel { get;  }
    public bool ShowButtonsOnLabel { get; }
    public bool ShowSavingConversationLabelProgress
    {
        get => _showSavingConversationLabelProgress;
        private set => SetProperty(ref _showSavingConversationLabelProgress, value);
    }
    public string? ShowConversationLabelErrorMessage
    {
        get => _showConversationLabelErrorMessage;
        private set => SetProperty(ref _showConversationLabelErrorMessage, value);
    }
    
    /// <summary>
    /// Selecting an item shows the saving indicator and awaits the callback. A null or false result
    /// clears the indicator, while a true result leaves it on.
    /// </summary>
    private DropDownMenuItem _CreateMenuItem(
        PatientThreadLabelViewModel item,
        Func<PatientThreadLabelViewModel, Task<bool?>> fnAddTicketLabel)
    {
        var addTicketLabelCommand = new AsyncRelayCommand(async() =>
        {
            ShowSavingConversationLabelProgress = true;
            var saveAttemptResult = await fnAddTicketLabel(item);
            switch (saveAttemptResult)
            {
                case null:
                    ShowSavingConversationLabelProgress = false;
                    break;
                case false:
                    ShowSavingConversationLabelProgress = false;
                    break;
            }
        });
        return new DropDownMenuItem{Description = item.Name, OnSelectAction = addTicketLabelCommand};
    }

    public string? MessageFailedTime { get; }

    /// <summary>
    /// Values outside the named ones are logged and rendered transparent rather than throwing.
    /// </summary>
    private static Brush _MapDeliveryStatusBrush(PatientThreadContentMessage.MessageDeliveryStatus deliveryStatus, BrushesHelper.Intensity intensity)
    {
        switch (deliveryStatus)
        {
            case PatientThreadContentMessage.MessageDeliveryStatus.Sent:
                return BrushesHelper.Blue.GetIntensity(intensity);
            
            case PatientThreadContentMessage.MessageDeliveryStatus.Scheduled:
                return BrushesHelper.Yellow.GetIntensity(intensity);
            
            case PatientThreadContentMessage.MessageDeliveryStatus.Cancelled:
            case PatientThreadContentMessage.MessageDeliveryStatus.Unknown:
            case PatientThreadContentMessage.MessageDeliveryStatus.Delivered:
            case PatientThreadContentMessage.MessageDeliveryStatus.Failed:
                return Brushes.Transparent;
            default:
                Log.Warning("Invalid DeliveryStatus in _MapDeliveryStatusBrush: {deliveryStatus}", deliveryStatus);
                return Brushes.Transparent;
        }
    }

    /// <summary>
    /// Pairs the full name with parsed initials; a null user gives null, so Sender and Initials
    /// both stay null.
    /// </summary>
    private static (string Item1, string Item2)? _MapUser(PatientThreadUser? user) => 
        user is null ? null : (user.Name, PersonNameParser.SplitToFirstLastInitials(user.Name));

    /// <summary>
    /// An unread state gives "Name (unread)". A read state gives "Read by Name (time)", or "Read by
    /// Name" when the formatted time is empty.
    /// </summary>
    private static ReadReceiptViewModel _MapReadReceipt(NoteUserState state)
    {
        var userName = state.User.Name;
        if (!state.HasRead) return new(false, $"{userName} (unread)");
        var readAt = DateTimeHelpers.ToDisplayDateAndTime(state.ReadAt);
        var subText = string.IsNullOrEmpty(readAt) ? userName : $"{userName} ({readAt})";
        return new(true, $"Read by {subText}");
    }

    /// <summary>
    /// Maps the persisted write state to display. InProgress sets saving on, shows no text and
    /// keeps the button. Success shows green text and no button. Failure shows red text and keeps
    /// the button for another attempt. Any other state, including None, shows no text and the
    /// button. Example: Success with a user and a time gives "Saved to Record", a CR LF, then "Name
    /// (time)".
    /// </summary>
    private static WriteToRecordMapping _GetWriteToRecordMapping(
        WriteToRecordState state,
        PatientThreadUser? lastWrittenBy,
        DateTimeOffset? lastWrittenAt)
    {
        switch (state)
        {
            case WriteToRecordState.InProgress:
                return new(true, null, BrushesHelper.GreyScale.Metal, true, IconKind.Tick);
            case WriteToRecordState.Success:
                var writtenByDisplay = lastWrittenBy is not null && lastWrittenAt.HasValue
                    ? $"\r\n{lastWrittenBy.Name} ({DateTimeHelpers.ToDisplayDateAndTime(lastWrittenAt.Value)})"
                    : string.Empty;
                var writtenAtDisplay = lastWrittenAt.HasValue
                    ? $" ({DateTimeHelpers.ToDisplayDateAndTime(lastWrittenAt.Value)})"
                    : string.Empty;
                // The name form wins whenever it is non-empty, which needs both writer and time;
                // otherwise the bracketed time is used, or nothing when the time is missing too.
                var writtenDisplay = writtenByDisplay != string.Empty ? writtenByDisplay : writtenAtDisplay;
                return new(false, "Saved to Record" + writtenDisplay, BrushesHelper.Green.Intensity130, false, IconKind.Success);
            case WriteToRecordState.Failure:
                return new(false, "Failed to save to record", BrushesHelper.Red.Intensity130, true, IconKind.Error);
            default:
                return new(false, null, BrushesHelper.GreyScale.Metal, true, IconKind.Tick);
        }
    }

    /// <summary>
    /// Types whose items can hold a save button. A label qualifies only when the flag is true, and
    /// the constructor feeds that flag from showButtonsOnLabel.
    /// </summary>
    private static bool _CanItemTypeBeWrittenToRecord(ThreadItemType type, bool canWriteToRecord)
    {
        return type switch
        {
            ThreadItemType.MessageToPatient => true,
            ThreadItemType.PatientResponseAnswered => true,
            ThreadItemType.PatientResponseUnanswered => true,
            ThreadItemType.PatientTriageMatched => true,
            ThreadItemType.PatientAppointmentRequest => true,
            ThreadItemType.ConversationLabel => canWriteToRecord,
            _ => false
        };
    }

    /// <summary>
    /// Copies the link, shows "Copied!" for three seconds, then restores the earlier text. The
    /// restore sits in finally, so a clipboard failure is logged and never leaves the label stuck.
    /// A null link copies an empty string.
    /// </summary>
    private async Task _CopyVideoLink(string? videoLink)
    {
        var snapshot = CopyLinkButtonText;
        try
        {
            Clipboard.SetText(videoLink ?? string.Empty);
            CopyLinkButtonText = "Copied!";
            await Task.Delay(3000);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Copy Video Link to clipboard");
        }
        finally
        {
            CopyLinkButtonText = snapshot;
        }
    }

    /// <summary>
    /// Opens the link in a browser through the shared system helper, passing the method name along
    /// with it.
    /// </summary>
    private static void _OpenVideoLink(string? videoLink) => 
        new SystemCalls().OpenUrlPreferModernBrowser(new DefaultBrowserHelper(), videoLink, nameof(_OpenVideoLink));
}
