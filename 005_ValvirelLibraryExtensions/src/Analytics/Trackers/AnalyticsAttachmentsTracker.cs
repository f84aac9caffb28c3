/*
 * Records analytics for attaching documents: uploads, list loads, modal buttons, removals and
 * failures. Newer events are desktop UserAnalyticsEvents built from global properties with typed
 * Properties keys. Older ones are fired from Events entries with string-keyed sets that start from
 * AnalyticsProperties.Empty. A successful attachment and a modal cancel each emit one of both
 * kinds. Newer events pass the caller's context through _ConvertAttachmentContext first, while
 * legacy events send it unchanged.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    public class AnalyticsAttachmentsTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsAttachmentsTracker(IAnalyticsTracker tracker)
            : base(tracker, "Attachments")
        {
        }

        /// <summary>
        /// Emits two events in order: the new upload response, then the legacy event. The new event
        /// carries the size in whole kilobytes rounded up and HasError fixed to false. For example,
        /// 1500 bytes gives 1500/1024 = 1.46, sent as 2, exactly 1024 gives 1, and 0 gives 0.
        /// </summary>
        public void DocumentAttachedSuccessfully(
            string sourceType,
            string fileExtension,
            long sizeInBytes,
            string checksum,
            DateTimeOffset? fileCreatedAt,
            string context)
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                        objectName: EventObjectName.AttachmentUpload,
                        objectType: EventObjectType.Button,
                        action: EventAction.Response),
                    AnalyticsProperties.CreateWithGlobalProperties(1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                        .AddProperty(Properties.AttachmentSizeKb, Math.Ceiling(sizeInBytes / 1024d))
                        .AddProperty(Properties.FileExtension, fileExtension)
                        .AddProperty(Properties.AttachmentType, sourceType)
                        .AddProperty(Properties.HasError, false)
                        .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context)),
                AnalyticsTrackerScope.All);

            // The legacy event gets a readable size string from ConvertToReadableFormat instead of
            // kilobytes; checksum and file creation time reach only this event.
            _DocumentAttachedSuccessfullyLegacy(
                    sourceType, 
                    fileExtension, 
                    sizeInBytes.ConvertToReadableFormat(), 
                    checksum,
                    fileCreatedAt, 
                    context);
        }

        /// <summary>
        /// The duration is sent as TotalSeconds, a fractional double, so 1500 ms becomes 1.5. The
        /// file count is added as given.
        /// </summary>
        public void AttachmentListLoaded(string context, int fileCount, TimeSpan timeTaken)
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                        objectName: EventObjectName.AttachmentList,
                        objectType: EventObjectType.List,
                        action: EventAction.Load),
                    AnalyticsProperties.CreateWithGlobalProperties(1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                        .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context))
                        .AddProperty(Properties.CountAttachment, fileCount)
                        .AddProperty(Properties.TimeTakenSec, timeTaken.TotalSeconds),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// IsDone is the inverse of wasLoading, so cancelling while the list is still loading
        /// records IsDone false. The new event is sent first, then the legacy cancel event with no
        /// property set passed.
        /// </summary>
        public void ClickedCancelFromModal(string context, bool wasLoading, TimeSpan timeOpen)
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                        objectName: EventObjectName.AttachmentListCancel,
                        objectType: EventObjectType.Button,
                        action: EventAction.Click),
                    AnalyticsProperties.CreateWithGlobalProperties(1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                        .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context))
                        .AddProperty(Properties.IsDone, !wasLoading)
                        .AddProperty(Properties.TimeTakenSec, timeOpen.TotalSeconds),
                AnalyticsTrackerScope.All);
            _Track(Events.AttachmentsUserClickedCancelFromModal);
        }

        /// <summary>
        /// Maps the two recognised context strings to the names the newer events use and returns
        /// every other value unchanged. A null context matches no constant and falls to the
        /// discard, so null comes back as null.
        /// </summary>
        private string _ConvertAttachmentContext(string legacyContext)
        {
            return legacyContext switch
            {
                "solveLin" => "ClinicianMessage",
                "Message Patient" => "PatientMessage",
                _ => legacyContext
            };
        }

        /// <summary>
        /// String keys are used here, the size arrives already formatted, and fileCreatedAt is
        /// added as the nullable DateTimeOffset itself rather than as a formatted string.
        /// </summary>
        private void _DocumentAttachedSuccessfullyLegacy(
           string sourceType,
           string fileExtension,
           string size,
           string checksum,
           DateTimeOffset? fileCreatedAt,
           string context) =>
       _Track(Events.AttachmentsDocumentAttachedSuccessfully, AnalyticsProperties.Empty
           .AddProperty("AttachmentType", sourceType)
           .AddProperty("FileExtension", fileExtension)
           .AddProperty("Size", size)
           .AddProperty("Checksum", checksum)
           .AddProperty("FileCreatedAt", fileCreatedAt)
           .AddProperty("Context", context));

        /// <summary>
        /// Legacy only; the three arguments go to Reason, Context and ActionTaken, and context is
        /// not converted.
        /// </summary>
        public void TrackFailedToAttach(string reason, string context, string action) =>
            _Track(Events.AttachmentsFailedToAttachDialogDisplayed, AnalyticsProperties.Empty
                .AddProperty("Reason", reason)
                .AddProperty("Context", context)
                .AddProperty("ActionTaken", action)); 

        public void ClickedAttachFromModal() =>
            _Track(Events.AttachmentsUserClickedAttachFromModal);

        public void ClickedGetHelpFromModal() =>
            _Track(Events.AttachmentsUserClickedGetHelpFromModal);

        public void NoDocumentsDisplayed() =>
            _Track(Events.AttachmentsNoDocumentsDisplayed);

        public void AttachFromProviderNotSupported(string reason) =>
            _Track(Events.AttachFromProviderNotSupported, AnalyticsProperties.Empty
                .AddProperty("Reason", reason));

        public void FailedToGetAttachmentsFromProvider(string errorMessage) =>
            _Track(Events.FailedToGetAttachmentsFromProvider, AnalyticsProperties.Empty
                .AddProperty("ErrorMessage", errorMessage));

        /// <summary>
        /// Unlike the success path, this fires only the legacy event, and it expects the size
        /// already formatted by the caller.
        /// </summary>
        public void DocumentAttachedUnsuccessfully(
            string sourceType,
            string fileExtension,
            string size,
            string checksum,
            string reason,
            string context) =>
            _Track(Events.AttachmentsDocumentAttachedUnsuccessfully, AnalyticsProperties.Empty
                .AddProperty("AttachmentType", sourceType)
                .AddProperty("FileExtension", fileExtension)
                .AddProperty("Size", size)
                .AddProperty("Checksum", checksum)
                .AddProperty("Reason", reason)
                .AddProperty("Context", context));

        public void DocumentRemoved(
            string sourceType,
            string fileExtension,
            string size,
            string checksum,
            string context) =>
            _Track(Events.AttachmentsDocumentRemoved, AnalyticsProperties.Empty
                .AddProperty("AttachmentType", sourceType)
                .AddProperty("FileExtension", fileExtension)
                .AddProperty("Size", size)
                .AddProperty("Checksum", checksum)
                .AddProperty("Context", context));

        /// <summary>
        /// These two return the tracker from _Track. They pass the entry's NameWithoutContext
        /// string instead of the Events entry itself, unlike the other legacy methods in this
        /// class.
        /// </summary>
        public IAnalyticsTracker TrackClickedAttachButton() =>
            _Track(Events.AttachmentsClickedAttachButton.NameWithoutContext, AnalyticsProperties.Empty);

        public IAnalyticsTracker TrackClickedAttachOption(string optionName) =>
            _Track(Events.AttachmentsClickedAttachDropDownOption.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("Option", optionName));
    }
}
