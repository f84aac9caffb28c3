/*
 * Implements IAttachmentViewModelForDesigner as one loaded local attachment with fixed size, name,
 * icons and colours. The state is also fixed for the compose view and the link display. Every
 * action method is empty, so the successful, non-error state shown here never changes.
 */
using valviRel.Shared.Attachments;
using valviRel.UI.Shared.Attachments;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class AttachmentMockViewModel : IAttachmentViewModelForDesigner
    {
        /// <summary>
        /// Built from the UTF-8 bytes of a short string, with a path-like id and no file creation
        /// time.
        /// </summary>
        public Attachment Attachment { get; } = Attachment.CreateWithLoadedAttachments(
            type: AttachmentSourceType.LocalFile,
            id: "C:\\Pictures\\test.docx",
            fileName: "test.docx",
            contents: Encoding.UTF8.GetBytes("Content"),
            fileCreatedAt: null
        );

        public AttachmentViewModel.AttachmentLoadingState LoadingState => AttachmentViewModel.AttachmentLoadingState.Successful;

        /// <summary>
        /// Computed on each read from AttachmentIcon, so it is true only if SvgIconsHelper.GetIcon
        /// returned null for the done icon.
        /// </summary>
        public bool IsLoading => AttachmentIcon is null;
        public string Id { get; } = "Id";

        public string AttachmentSize { get; } = "2.5MB";

        public string AttachmentName { get; } = "test.docx";

        public string TimeAddedDisplay { get; } = "";

        public bool IsRemoveDisplayed { get; } = true;

        public bool IsPreviewEnabled { get; } = true;

        /// <summary>
        /// No initializer, so this is null, and so is PreviewAttachmentCommand.
        /// </summary>
        public ICommand RemoveLinkCommand { get; }

        public ImageSource AttachmentIcon { get; } = SvgIconsHelper.GetIcon("Line.Done", BrushesHelper.Green.Intensity130);

        public ImageSource RemoveLinkIcon { get; } = SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Red.Intensity130);

        public SolidColorBrush TextColour { get; } = BrushesHelper.GreyScale.Night;

        public SolidColorBrush BackgroundColour { get; } = BrushesHelper.GreyScale.White;

        public SolidColorBrush BorderColour { get; } = BrushesHelper.GreyScale.Silver;

        public SolidColorBrush RemoveLinkBackgroundColour { get; } = BrushesHelper.GreyScale.Cloud;

        public string HeaderText { get; } = "Some Header Text";

        public string LinkText { get; } = "Some Link Text";

        public SolidColorBrush ComposeTextColour { get; } = BrushesHelper.Purple10;

        public SolidColorBrush ComposeBackgroundColour { get; } = BrushesHelper.GreyScale.Cloud;

        public ImageSource ComposeAttachmentIcon { get; } = SvgIconsHelper.GetIcon("Line.Done", BrushesHelper.Green.Intensity130);

        public SolidColorBrush ComposeBorderColour { get; } = BrushesHelper.MediumYellow;

        public FontWeight AttachmentNameFontWeight { get; } = FontWeights.Normal;

        public ICommand PreviewAttachmentCommand { get; }

        public bool IsInErrorState => false;

        public bool IsFile => true;

        public bool IsFileAndNotError => false;

        /// <summary>
        /// Preview, Remove and the three Display methods ignore their arguments, so calling them
        /// leaves every property unchanged.
        /// </summary>
        public void Preview()
        {
        }

        public void Remove()
        {
        }

        public void DisplayInTooLargeErrorState(Attachment attachment, string errorMessage)
        {
        }

        public void DisplayInGenericErrorState(string errorMessage)
        {
        }

        public void DisplayInLoadedState(Attachment attachment, Func<AttachmentViewModel, System.Threading.Tasks.Task> fnPreviewAttachment, bool isPreviewEnabled)
        {
        }

        /// <summary>
        /// Not initialized, so it holds the default value of LinkType.
        /// </summary>
        public LinkType LinkType { get; }
        public bool IsRemoveButtonEnabled => true;
        /// <summary>
        /// SelectedSlotType, AppointmentTypeDescription, PatientResponseTimeLimitMessage and
        /// SpecificClinicianText are all null, while TargetOdsName has sample text.
        /// </summary>
        public string SelectedSlotType { get; } = null;
        public string TargetOdsName { get; } = "The Mega Practice Practicioner Surgery Place";
        public string AppointmentTypeDescription { get; } = null;
        public string PatientResponseTimeLimitMessage { get; } = null;
        public string SpecificClinicianText { get; } = null;

        /// <summary>
        /// Static, so the same null value is shared by every instance.
        /// </summary>
        public static string SelfBookMessage { get; } = null;
    }
}
