/*
 * Defines what an attachment row exposes to the UI. IAttachmentViewModel carries the attachment,
 * its display text, a loading state with boolean flags for binding, and three calls that put the
 * row into a loaded, a too-large error or a generic error display. IAttachmentViewModelForDesigner
 * extends it with the commands, icons, brushes and text a view binds to. These include a separate
 * set of compose-view colours and appointment-related text.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.Shared.Attachments;
using valviRel.Shared.Extensions;
using valviRel.UI.Types;

namespace valviRel.UI.Shared.Attachments
{
    public enum LinkType
    {
        Document,
        NhsChoices,
        PatientResponse,
        Florey,
        Video,
        Appointment
    }

    public interface IAttachmentViewModel
    {
        string Id { get; }
        Attachment Attachment { get; }
        string AttachmentSize { get; }
        string AttachmentName { get; }
        string TimeAddedDisplay { get; }
        /// <summary>
        /// The state type is nested in the concrete AttachmentViewModel class, so this interface
        /// depends on that class.
        /// </summary>
        AttachmentViewModel.AttachmentLoadingState LoadingState { get; }
        bool IsLoading { get; }
        bool IsRemoveDisplayed { get; }
        bool IsRemoveButtonEnabled { get; }
        bool IsPreviewEnabled { get; }
        bool IsInErrorState { get; }
        bool IsFile { get; }
        bool IsFileAndNotError { get; }
        LinkType LinkType { get; }
        string TargetOdsName { get; }
        void Preview();
        void Remove();
        /// <summary>
        /// Unlike the generic error call, the too-large case also receives the attachment itself,
        /// so the row can still show it.
        /// </summary>
        void DisplayInTooLargeErrorState(Attachment attachment, string errorMessage);
        void DisplayInGenericErrorState(string errorMessage);
        /// <summary>
        /// The caller supplies the preview behaviour as an asynchronous callback that receives the
        /// concrete view model, together with whether preview is allowed.
        /// </summary>
        void DisplayInLoadedState(Attachment attachment, Func<AttachmentViewModel, Task> fnPreviewAttachment, bool isPreviewEnabled);
    }

    public interface IAttachmentViewModelForDesigner : IAttachmentViewModel
    {
        ICommand RemoveLinkCommand { get; }
        ICommand PreviewAttachmentCommand { get; }

        ImageSource AttachmentIcon { get; }
        ImageSource RemoveLinkIcon { get; }

        SolidColorBrush TextColour { get; }
        SolidColorBrush BackgroundColour { get; }
        SolidColorBrush BorderColour { get; }
        SolidColorBrush RemoveLinkBackgroundColour { get; }

        string HeaderText { get; }
        string LinkText { get; }

        ImageSource ComposeAttachmentIcon { get; }
        SolidColorBrush ComposeTextColour { get; }
        SolidColorBrush ComposeBorderColour { get; }
        SolidColorBrush ComposeBackgroundColour { get; }

        string SelectedSlotType { get; }
        string AppointmentTypeDescription { get; }
        FontWeight AttachmentNameFontWeight { get; }
        string SpecificClinicianText { get; }
    }
}
