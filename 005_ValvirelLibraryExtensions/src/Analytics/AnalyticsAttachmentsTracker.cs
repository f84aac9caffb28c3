/*
 * Records desktop attachment analytics: documents attached, removed or failing to attach, the
 * attachment list loading, and clicks in the attach modal and menu. Newer methods build a desktop
 * UserAnalyticsEvent with the global properties (version 1, healthcare professional, logged in)
 * and map the caller's context through _ConvertAttachmentContext. Older methods send a predefined
 * Events entry with string-keyed properties and the raw context. A successful attach is sent in
 * both forms, and so is a modal cancel. Every event goes through the inherited _Track under
 * Contexts.Attachments.
 */
using System;
using Valvirel.Library.Extensions.Debug;

namespace Valvirel.Library.Extensions.Analytics;

/// <summary>   Tracks Attachment analytics.  </summary>
public class AnalyticsAttachmentsTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>   Constructor.    </summary>
    /// <param name="tracker">  The tracker. </param>
    public AnalyticsAttachmentsTracker(IAnalyticsTracker tracker)
        : base(tracker, Contexts.Attachments)
    {
    }

    /// <summary>   Tracks when a patient document has been attached. Shouldn't be called on cancel. </summary>
    /// <param name="sourceType">               Type of the attachment source. </param>
    /// <param name="fileExtension">            The file extension. </param>
    /// <param name="sizeInBytes">                  The size. </param>
    /// <param name="checksum">                 The checksum. </param>
    /// <param name="fileCreatedAt">            The file created at. </param>
    /// <param name="context">                  The attachment context. </param>
    public void DocumentAttachedSuccessfully(string sourceType, string fileExtension, long sizeInBytes, string checksum, DateTimeOffset? fileCreatedAt, string context)
    {
        // Size is sent in whole kilobytes, rounded up: 1500 bytes gives 1500/1024 ≈ 1.46, reported
        // as 2, while 1024 gives exactly 1 and 0 gives 0. HasError is fixed at false because this
        // path covers only successful attaches.
        _Track(
            UserAnalyticsEvent.CreateForDesktop(EventObjectName.AttachmentUpload, EventObjectType.Button, EventAction.Response),
            AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AttachmentSizeKb, Math.Ceiling(sizeInBytes / 1024d))
                .AddProperty(Properties.FileExtension, fileExtension)
                .AddProperty(Properties.AttachmentType, sourceType)
                .AddProperty(Properties.HasError, false)
                .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context)));

        // The legacy event is sent after the new one. It gets the size as text from
        // ConvertToReadableFormat instead of the kilobyte number, plus the checksum, file
        // timestamp and unmapped context that the new event leaves out.
        _DocumentAttachedSuccessfullyLegacy(sourceType, fileExtension, sizeInBytes.ConvertToReadableFormat(), checksum, fileCreatedAt, context);
    }

    public void AttachmentListLoaded(string context, int fileCount, TimeSpan timeTaken)
    {
        // TimeTakenSec uses TotalSeconds, so fractions are kept: a load of one and a half seconds
        // is sent as 1.5, not 1.
        _Track(
            UserAnalyticsEvent.CreateForDesktop(EventObjectName.AttachmentList, EventObjectType.List, EventAction.Load),
            AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context))
                .AddProperty(Properties.CountAttachment, fileCount)
                .AddProperty(Properties.TimeTakenSec, timeTaken.TotalSeconds));
    }

    public void ClickedCancelFromModal(string context, bool wasLoading, TimeSpan timeOpen)
    {
        // IsDone is the inverse of wasLoading, so cancelling while the list is still loading
        // reports IsDone false.
        _Track(
            UserAnalyticsEvent.CreateForDesktop(EventObjectName.AttachmentListCancel, EventObjectType.Button, EventAction.Click),
            AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AttachmentContext, _ConvertAttachmentContext(context))
                .AddProperty(Properties.IsDone, !wasLoading)
                .AddProperty(Properties.TimeTakenSec, timeOpen.TotalSeconds));

        // The named cancel event is sent after the new-style one, so each cancel is recorded
        // twice, once in each format.
        _Track(Events.AttachmentsUserClickedCancelFromModal);
    }

    /// <summary>
    /// Renames two known legacy context values and passes every other value, null included, through
    /// unchanged. For example, "Message Patient" becomes "PatientMessage", while an unrecognised
    /// context comes back as given.
    /// </summary>
    private string _ConvertAttachmentContext(string legacyContext)
    {
        switch (legacyContext)
        {
            case "solveLin":
                return "ClinicianMessage";
            case "Message Patient":
                return "PatientMessage";
            default:
                return legacyContext;
        }
    }

    /// <summary>
    /// Sends the older attach event with literal string keys and the caller's original context.
    /// This is why DocumentAttachedSuccessfully passes context here without mapping it.
    /// </summary>
    private void _DocumentAttachedSuccessfullyLegacy(string sourceType, string fileExtension, string size, string checksum, DateTimeOffset? fileCreatedAt, string context)
    {
        _Track(
            Events.AttachmentsDocumentAttachedSuccessfully,
            AnalyticsProperties.Empty
                .AddProperty("AttachmentType", sourceType)
                .AddProperty("FileExtension", fileExtension)
                .AddProperty("Size", size)
                .AddProperty("Checksum", checksum)
                .AddProperty("FileCreatedAt", fileCreatedAt)
                .AddProperty("Context", context));
    }

    public void TrackFailedToAttach(string reason, string context, string action)
    {
        _Track(
            Events.AttachmentsFailedToAttachDialogDisplayed,
            AnalyticsProperties.Empty.AddProperty("Reason", reason)
                .AddProperty("Context", context)
                .AddProperty("ActionTaken", action));
    }

    public void ClickedAttachFromModal()
    {
        _Track(Events.AttachmentsUserClickedAttachFromModal);
    }

    public void ClickedGetHelpFromModal()
    {
        _Track(Events.AttachmentsUserClickedGetHelpFromModal);
    }

    public void NoDocumentsDisplayed()
    {
        _Track(Events.AttachmentsNoDocumentsDisplayed);
    }

    public void AttachFromProviderNotSupported(string reason)
    {
        _Track(Events.AttachFromProviderNotSupported, AnalyticsProperties.Empty.AddProperty("Reason", reason));
    }

    public void FailedToGetAttachmentsFromProvider(string errorMessage)
    {
        _Track(Events.FailedToGetAttachmentsFromProvider, AnalyticsProperties.Empty.AddProperty("ErrorMessage", errorMessage));
    }

    /// <summary>
    /// Like DocumentRemoved, this takes the size already as text and the context unmapped. It sends
    /// only the named event, with no new-style counterpart.
    /// </summary>
    public void DocumentAttachedUnsuccessfully(string sourceType, string fileExtension, string size, string checksum, string reason, string context)
    {
        _Track(
            Events.AttachmentsDocumentAttachedUnsuccessfully,
            AnalyticsProperties.Empty
                .AddProperty("AttachmentType", sourceType)
                .AddProperty("FileExtension", fileExtension)
                .AddProperty("Size", size)
                .AddProperty("Checksum", checksum)
                .AddProperty("Reason", reason)
                .AddProperty("Context", context));
    }

    public void DocumentRemoved(string sourceType, string fileExtension, string size, string checksum, string context)
    {
        _Track(
            Events.AttachmentsDocumentRemoved,
            AnalyticsProperties.Empty
                .AddProperty("AttachmentType", sourceType)
                .AddProperty("FileExtension", fileExtension)
                .AddProperty("Size", size)
                .AddProperty("Checksum", checksum)
                .AddProperty("Context", context));
    }

    public IAnalyticsTracker TrackClickedAttachButton()
    {
        // Unlike the other methods, this one and TrackClickedAttachOption pass the event's
        // NameWithoutContext and return the tracker that _Track returns, so callers can keep using
        // it.
        return _Track(Events.AttachmentsClickedAttachButton.NameWithoutContext, AnalyticsProperties.Empty);
    }

    public IAnalyticsTracker TrackClickedAttachOption(string optionName)
    {
        return _Track(Events.AttachmentsClickedAttachDropDownOption.NameWithoutContext,
            AnalyticsProperties.Empty.AddProperty("Option", optionName));
    }
}
