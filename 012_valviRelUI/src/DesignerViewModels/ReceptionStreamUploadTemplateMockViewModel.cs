/*
 * Holds constant sample values for the upload template view: an error message in the red brush
 * while a submission is in progress, a file path, and a comma-separated list of two codes.
 */
using System.Windows.Media;
using valviRel.UI.ReceptionStream;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class ReceptionStreamUploadTemplateMockViewModel : IReceptionStreamUploadTemplateViewModel
    {
        public string FilePath { get; set; } = @"C:\User\SomeUser\Downloads\Content.xlsx";
        public string NationalCodes { get; set; } = "A10000,A10001";
        public string UploadMessage { get; } = "Some Error";
        public Brush UploadMessageBrush { get; } = BrushesHelper.Red.Intensity100;
        public bool IsErrorVisible { get; } = true;
        public bool IsSubmitting { get; } = true;
        public ButtonViewModel Submit { get; } = new ButtonViewModel(null, true, "Submit Change");
    }
}
